/*
 * Ends MiniGame02 with result 1 when any 2D trigger enters this object.
 */
using MEC;
using UnityEngine;

public class MiniGame02_Touch : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        Timing.RunCoroutine(MiniGame02.Instance.GameOver(1));
    }
}
