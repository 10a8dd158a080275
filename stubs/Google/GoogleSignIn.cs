// Stand-in for Google Sign-In for Unity: signing in completes with the one local player (no network here).
using System.Threading.Tasks;
using Firebase;
using UnityEngine;

namespace Google
{
    public class GoogleSignInConfiguration
    {
        public string WebClientId;
        public bool RequestEmail;
        public bool RequestIdToken;
    }

    public class GoogleSignInUser
    {
        public string IdToken { get; set; }
    }

    public class GoogleSignIn
    {
        public static GoogleSignInConfiguration Configuration { get; set; }
        public static GoogleSignIn DefaultInstance { get; } = new GoogleSignIn();

        public Task<GoogleSignInUser> SignIn()
        {
            Debug.Log("Google Sign-In: the local player signs in");
            return FrameTaskScheduler.Done(new GoogleSignInUser { IdToken = "local-player-token" });
        }
    }
}
