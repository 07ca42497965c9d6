/*
 * Holds the state of one debug window: its ID, default and current position, visibility, and the
 * draw tasks it runs inside a scroll view. UpdateGUI acts as the window function and does nothing
 * for other window IDs or while hidden. Setting visible raises OnShow only when the value actually
 * changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DevWindowTask
{
	public bool allowDrag = true;

	public bool autoFullScreen;

	public List<DevDrawTask> drawTask = new List<DevDrawTask>();
	private bool _visible = false;
	public Rect defaultPos;
	public Rect position;

	private Vector2 scrollPos = Vector2.zero;

	public DevWindowTask(int _windowID, Rect _defaultPos, DevDrawTask _firstTask, bool _visible = false)
	{
		this.windowID = _windowID;
		this.label = _firstTask.label;
		this.position = this.defaultPos = _defaultPos;
		this.visible = _visible;
		// The list is new and empty here, so the reverses leave the first task as its only entry.
		this.drawTask.Reverse();
		this.drawTask.Add(_firstTask);
		this.drawTask.Reverse();
		this.scrollPos = Vector2.zero;
	}

	public event Action<bool> OnShow;

	public string label { get; private set; }

	public bool IsEmpty
	{
		get
		{
			return (this.drawTask.Count == 0);
		}
	}

	public int windowID { get; private set; }

	public bool visible
	{
		get
		{
			return this._visible;
		}
		set
		{
			bool changed = !(this._visible == value);
			this._visible = value;
			if ((changed) && (this.OnShow != null))
			{
				this.OnShow(this._visible);
			}
		}
	}

	public void UpdateGUI(int _id)
	{
		if ((_id == this.windowID) && this.visible)
		{
			this.scrollPos = GUILayout.BeginScrollView(this.scrollPos, new GUILayoutOption[0]);
			this.DrawAllTasks();
			GUILayout.EndScrollView();
			if (this.allowDrag)
			{
				GUI.DragWindow(new Rect(0f, 0f, this.position.width, this.position.height));
			}
		}
	}

	private void DrawAllTasks()
	{
		// Walks backwards so RemoveAt does not skip the next entry; tasks whose target reference
		// is null are dropped, and the rest draw from last to first.
		for (int i = this.drawTask.Count - 1; i >= 0; i--)
		{
			if (object.ReferenceEquals(null, this.drawTask[i].target))
			{
				Debug.LogWarning("something is wrong, target not exist.");
				this.drawTask.RemoveAt(i);
			}
			else
			{
				this.drawTask[i].OnGUI();
			}
		}
	}
}
