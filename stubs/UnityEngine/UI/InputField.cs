// Stand-in for the engine's UI InputField (UnityEngine.UI): keeps its text.
namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
        public int characterLimit { get; set; }
        public bool interactable { get; set; } = true;
    }
}
