/*
 * MonoBehaviour with an EventName field and two empty methods.
 */
using UnityEngine;

public class TenjinExampleScript : MonoBehaviour {

	public string EventName;

	public void setName(){
	}

	public void Call(){
	}
}
