/*
 * Runs registered IEnumerator routines on one Unity coroutine owned by a single scheduler object
 * that is created on first use. AddRoutine stores each routine together with a text trace of the
 * methods that called it. CoroutineRunner advances every stored routine once per frame inside
 * TimeoutDetector.Start, passing that trace and the number 33, and drops routines that have
 * finished. CoroutineRunner.Run forwards to the shared instance and ignores its behaviour
 * argument.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvdaFen.Diagnostics;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;

public class CoroutineScheduler : MonoBehaviour
{

	private static CoroutineScheduler _Instance;
	public static CoroutineScheduler Instance
	{
		get
		{
			// The first read builds a new GameObject and starts the runner loop. The cr check in
			// StartRunner stops a later Start call from launching a second loop.
			if (_Instance == null)
			{
				GameObject go = new GameObject();
				go.name = "CustomScheduler";
				_Instance = go.AddComponent<CoroutineScheduler>();
				_Instance.StartRunner();
			}
			return _Instance;
		}
	}
	private Coroutine cr;
	private List<CoroutineStruct> routines=new List<CoroutineStruct>();

	// Use this for initialization
	void Start()
	{
		StartRunner();
		// A scheduler placed in a scene becomes the shared instance only if Instance had not
		// already created one.
		if (_Instance == null)
		{
			_Instance = this;
		}
	}

	private void StartRunner()
	{
		if (cr == null)
		{
			cr = StartCoroutine(CoroutineRunner());
		}
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void AddRoutine(IEnumerator routine)
	{
		CoroutineStruct cStruct = new CoroutineStruct();
		cStruct.Routine = routine;
		StringBuilder formattedFrame = new StringBuilder("Generated from: ");
		StackTrace ownStackTrace = new StackTrace(true);
		if (ownStackTrace != null)
		{
			foreach (StackFrame frame in ownStackTrace.GetFrames())
			{
				MethodBase method = frame.GetMethod();

				if (method == null)
					continue;

				// Frames belonging to AddRoutine itself are skipped, so the trace begins at its
				// caller.
				if ("AddRoutine".Equals(method.Name))
				{
					continue;
				}

				string typeName = method.ReflectedType == null ? string.Empty : method.ReflectedType.Name;
				formattedFrame.AppendFormat("{0}::{1}(", typeName, method.Name);

				ParameterInfo[] pInfos = method.GetParameters();

				string[] paramStrings = new string[pInfos.Length];
				for (int i = 0; i < pInfos.Length; i++)
				{
					paramStrings[i] = pInfos[i].ParameterType.Name;
				}

				formattedFrame.AppendFormat("{0}) at line {1}\r\n", string.Join(",", paramStrings), frame.GetFileLineNumber());
			}
		}
		cStruct.ContextString = formattedFrame.ToString();

		routines.Add(cStruct);
	}

	private IEnumerator CoroutineRunner()
	{

		while (true)
		{
			List<CoroutineStruct> ToBRemoved = new List<CoroutineStruct>();
			// Count is read again on each pass, so a routine added during a step still runs in
			// this frame. The Current value of a routine is never read, so every yielded value
			// just means "resume next frame". Finished routines are removed after the loop, so the
			// list is not changed while it is being indexed.
			for (int i = 0; i < routines.Count; i++)
			{
				bool moveNext=false;
				using (TimeoutDetector.Start("CoroutineScheduler", routines[i].ContextString, 33))
				{
					moveNext =routines[i].Routine.MoveNext();
				}

				if (!moveNext)
				{
					ToBRemoved.Add(routines[i]);
				}
			}
			for (int i = 0; i < ToBRemoved.Count; i++)
			{
				routines.Remove(ToBRemoved[i]);
			}
			yield return null;
		}
	}
}
public class CoroutineStruct
{
	public IEnumerator Routine;
	public string ContextString;
}
public class CoroutineRunner
{
	public static void Run(IEnumerator routine, MonoBehaviour behaviour)
	{
		CoroutineScheduler.Instance.AddRoutine(routine);
	}
}
