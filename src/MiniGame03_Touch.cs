using MEC;
using UnityEngine;

public class MiniGame03_Touch : MonoBehaviour
{
    void OnCollisionEnter2D(Collision2D coll)
    {
        // Any collision while airborne, other than with DeadLimit, counts as a landing. The DeadLimit check still runs
        // afterward.
        if(!MiniGame03.Instance.IsReadyToFly && coll.gameObject.name != "DeadLimit")
            MiniGame03.Instance.CheckBox(coll.gameObject);
        if(coll.gameObject.name == "DeadLimit")
        {
            // Falling onto DeadLimit ends the game with the default result.
            Timing.RunCoroutine(MiniGame03.Instance.GameOver());
        }
    }
}
