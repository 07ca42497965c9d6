/*
 * Holds an origin transform and a set of button transforms.
 */
using UnityEngine;

public class AnimatedExplodingButtons : MonoBehaviour {

	public Transform Origin;
	public Transform[] Buttons;
	

}
