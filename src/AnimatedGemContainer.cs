/*
 * Holds references to a gem display's button and label.
 */
using UnityEngine;

public class AnimatedGemContainer : MonoBehaviour 
{
	public UIButton Button;
	public UILabel GemLabel;
}
