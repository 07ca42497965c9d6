/*
 * Attribute for methods that marks them as debug GUI callbacks, carrying a label, a width, height,
 * top and left, and a visible flag.
 */
using UnityEngine;
using System;
[AttributeUsageAttribute (AttributeTargets.Method)]
public class DevGUICallBack:Attribute{
	public string Label = string.Empty;
	public float width,height,top,left;
	public bool visible;
	public DevGUICallBack(string label = "",float width = 0, float height = 0, float top = 0, float left = 0,bool visible = false){
		this.Label = label;
		this.width = width;
		this.height = height;
		this.top = top;
		this.left = left;
		this.visible = visible;
	}
}
