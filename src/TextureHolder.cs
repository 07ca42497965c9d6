/*
 * Holds an assignable array of textures and has no behaviour of its own.
 */
using UnityEngine;

public class TextureHolder : MonoBehaviour {

    public Texture[] Textures;
}
