using UnityEngine;

public class CGContentObj : MonoBehaviour
{
    /// <summary>
    /// Public entry point so the private Kill can also be called from code.
    /// </summary>
    public void InvokeKill()
    {
        Kill();
    }

    // When the clip play is done,
    // it will call the function.
    // in CLIP.
    private void Kill()
    {
        ObjectPoolManager.DestroyPooled(this.gameObject);
    }
}
