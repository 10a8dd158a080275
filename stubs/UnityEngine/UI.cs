// Stand-in for Unity's uGUI (UnityEngine.UI): only Text, which keeps what is set.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
