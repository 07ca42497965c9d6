using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The developer menu: each [DevGUICallBack] method of a registered object is a window of its own.
/// While visible, it lists the windows, a button each that shows or hides one, and draws the shown
/// ones.
/// </summary>
public class DevManager : DevSingleTon<DevManager>
{
	public bool visible;

	private readonly List<DevWindowTask> _windows = new List<DevWindowTask>();

	private int _lastWindowId;

	public void Register(object target)
	{
		if (_windows.Exists(w => w.drawTask.Exists(t => t.target == target)))
		{
			return;
		}
		foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			// Overrides carry the attribute of the method they override.
			var callBack = (DevGUICallBack)Attribute.GetCustomAttribute(method, typeof(DevGUICallBack));
			if (callBack != null)
			{
				var position = new Rect(callBack.left, callBack.top, callBack.width, callBack.height);
				_windows.Add(new DevWindowTask(++_lastWindowId, position, new DevDrawTask(target, callBack.Label, method), callBack.visible));
			}
		}
	}

	public void UnRegister(object target)
	{
		foreach (DevWindowTask window in _windows)
		{
			window.drawTask.RemoveAll(t => t.target == target);
		}
		_windows.RemoveAll(w => w.IsEmpty);
	}

	public void OnGUI()
	{
		if (!visible)
		{
			return;
		}
		// A callback may register or unregister while the windows are drawn.
		foreach (DevWindowTask window in _windows.ToArray())
		{
			if (GUILayout.Button(window.label))
			{
				window.visible = !window.visible;
			}
		}
		foreach (DevWindowTask window in _windows.ToArray())
		{
			if (window.visible)
			{
				window.position = GUI.Window(window.windowID, window.position, window.UpdateGUI, window.label);
			}
		}
	}
}
