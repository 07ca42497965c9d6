using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;

using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.Unity.Views;

/// <summary>
/// Attached to the club icon edit object; Start and Update currently do nothing.
/// </summary>
public class ClubIconEditView : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
