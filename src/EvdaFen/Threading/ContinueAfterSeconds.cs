/*
 * A YieldInstruction that only holds a settable Seconds value.
 */
using UnityEngine;

namespace EvdaFen.Threading
{
	public class ContinueAfterSeconds : YieldInstruction
	{
		public ContinueAfterSeconds(float seconds)
		{
			this.Seconds = seconds;
		}

		public float Seconds { get; set; }
	}
}
