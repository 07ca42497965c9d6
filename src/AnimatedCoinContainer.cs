/*
 * Holds references to a coin display's button and label.
 */
using UnityEngine;

public class AnimatedCoinContainer : MonoBehaviour 
{
	public UIButton Button;
	public UILabel CoinLabel;
}
