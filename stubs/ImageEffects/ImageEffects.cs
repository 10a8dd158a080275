// Stand-in for Unity's standard image effects (BloomOptimized, BlurOptimized) and the project's BlurPostProcess: plain, they keep their settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
    }

    public class BloomOptimized : PostEffectsBase
    {
        public float intensity = 0.75f;
    }

    public class BlurOptimized : PostEffectsBase
    {
    }
}

public class BlurPostProcess : MonoBehaviour
{
    public float Interation { get; set; } = 1f;
    public float Offset { get; set; }
}
