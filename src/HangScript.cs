/*
 * Blocks the calling thread for thirty seconds when the component starts.
 */
using UnityEngine;
using System.Threading;

public class HangScript : MonoBehaviour
{
	void Start ()
	{
		Thread.Sleep (30000);
	}
	
	void Update ()
	{
	
	}
}
