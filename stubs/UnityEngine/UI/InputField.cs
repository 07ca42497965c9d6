// Stand-in for the engine's UI InputField (UnityEngine.UI): keeps its text.
namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
