// Stand-in for spine-unity (Spine.Unity): SkeletonAnimation advances its AnimationState each frame with Time.deltaTime.
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>Skeleton data is art; Resources.Load gives a blank one.</summary>
    public class SkeletonDataAsset : ScriptableObject { }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [System.NonSerialized] public Skeleton skeleton;

        public MeshRenderer meshRenderer { get; protected set; }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        [System.NonSerialized] public AnimationState state;
        public bool loop;
        [SerializeField] private string _animationName;

        /// <summary>The animation on track 0; setting it plays that animation with loop, unless it already plays so.</summary>
        public string AnimationName
        {
            get
            {
                TrackEntry entry = state == null ? null : state.GetCurrent(0);
                return entry != null ? entry.name : _animationName;
            }
            set
            {
                TrackEntry entry = state == null ? null : state.GetCurrent(0);
                if (entry != null && entry.name == value && entry.loop == loop)
                    return;
                _animationName = value;
                if (state == null)
                    return;
                if (string.IsNullOrEmpty(value))
                    state.ClearTrack(0);
                else
                    state.SetAnimation(0, value, loop);
            }
        }

        /// <summary>A new object with a SkeletonAnimation of that data and skin, drawn at that sorting order.</summary>
        public static SkeletonAnimation KF_NwSkaObj(SkeletonDataAsset skeletonDataAsset, string skin, int layer, int objectLayer = 0)
        {
            GameObject go = new GameObject(skin);
            go.layer = objectLayer;
            SkeletonAnimation animation = go.AddComponent<SkeletonAnimation>();
            animation.skeletonDataAsset = skeletonDataAsset;
            animation.initialSkinName = skin;
            animation.Initialize(true);
            animation.meshRenderer.sortingOrder = layer;
            return animation;
        }

        /// <summary>Builds the skeleton (with initialSkinName) and a new state playing AnimationName, if any.</summary>
        public void Initialize(bool overwrite)
        {
            if (state != null && !overwrite)
                return;
            if (meshRenderer == null)
                meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            skeleton = new Skeleton(initialSkinName);
            state = new AnimationState();
            if (!string.IsNullOrEmpty(_animationName))
                state.SetAnimation(0, _animationName, loop);
        }

        // A scene's SkeletonAnimation carries its skeleton data, so it gets a state at once.
        private void Awake()
        {
            Initialize(false);
        }

        private void Update()
        {
            if (state != null)
                state.Update(Time.deltaTime);
        }
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.r = color.r;
            skeleton.g = color.g;
            skeleton.b = color.b;
            skeleton.a = color.a;
        }

        public static Color GetColor(this Skeleton skeleton)
        {
            return new Color(skeleton.r, skeleton.g, skeleton.b, skeleton.a);
        }
    }
}
