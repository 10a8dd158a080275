// Stand-in for Firebase Auth: signing in with any credential gives the one local player (no network here).
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Auth
{
    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        public FirebaseUser CurrentUser { get; private set; }

        /// <summary>
        /// This task never faults here; Firebase faults it when the credential is refused.
        /// </summary>
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            CurrentUser = new FirebaseUser();
            Debug.Log("Firebase Auth: signed in as " + CurrentUser.UserId);
            return FrameTaskScheduler.Done(CurrentUser);
        }
    }

    public class FirebaseUser
    {
        public string UserId => "local-player";
        public string Email => "local-player@localhost";
    }

    public class Credential
    {
    }

    public static class GoogleAuthProvider
    {
        public static Credential GetCredential(string idToken, string accessToken) => new Credential();
    }
}
