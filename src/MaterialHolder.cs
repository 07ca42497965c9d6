/*
 * Holds an inspector-assigned array of materials and has no behavior of its own.
 */
using UnityEngine;

public class MaterialHolder : MonoBehaviour {

    public Material[] Materials;
}
