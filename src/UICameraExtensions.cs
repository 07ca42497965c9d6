/*
 * Renumbers every UIPanel below a UICamera to depths 0, 1, 2 and so on, in GetComponentsInChildren
 * order.
 */
using UnityEngine;

public static class UICameraExtensions
{
	public static void AdjustPanelDepths(this UICamera uiCamera)
	{
		UIPanel[] panels = uiCamera.GetComponentsInChildren<UIPanel>();
		
		for(int i=0; i<panels.Length; ++i)
		{
			panels[i].depth = i;
		}
	}
}
