/*
 * Wraps one parameterless method and the object to call it on, so a window can invoke it on each
 * GUI pass; a null target or an ArgumentException from the call draws a short label naming the
 * method instead.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DevDrawTask
{
	private MethodInfo callback;
	public string label;

	public object target;

	public DevDrawTask(object _target, string _label, MethodInfo _callback)
	{
		this.target = _target;
		this.label = _label;
		this.callback = _callback;
	}

	public void OnGUI()
	{
		try
		{
			if (!object.ReferenceEquals(null, this.target))
			{
				if ((this.target != null) && (this.callback != null))
				{
					// Invoke passes no arguments, so only methods without parameters fit.
					this.callback.Invoke(this.target, null);
				}
			}
			else
			{
				GUILayout.Label("DrawTask [" + this.callback.Name + "] target null.", new GUILayoutOption[0]);
			}
		}
		catch (ArgumentException)
		{
			GUILayout.Label("DrawTask [" + this.callback.Name + "] exception.", new GUILayoutOption[0]);
		}
	}
}
