// Stand-in for UniFBX's UniFBXTexture2D (the component an imported FBX model carries for its textures).
using UnityEngine;

public class UniFBXTexture2D : MonoBehaviour
{
}
