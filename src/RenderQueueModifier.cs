/*
 * Keeps the renderers below this object one render queue step in front of or behind an NGUI
 * widget's draw call, rechecking every FixedUpdate.
 */
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour {

	public enum RenderType
	{
		Front,
		Back
	}

	public UIWidget m_target;
	public RenderType m_type;

	private Renderer[] _renderers;
	private int _lastQueue;

	// Use this for initialization
	void Start () 
	{
		_renderers = GetComponentsInChildren<Renderer>();
		UpdateRenderQueue();
	}

	void UpdateRenderQueue()
	{
		if(m_target == null || m_target.drawCall == null) 
		{
			return;
		}

		int renderQueue = m_target.drawCall.renderQueue;

		renderQueue += (m_type == RenderType.Front) ? 1 : -1;

		// Materials are rewritten only when the computed queue changes, and .material edits each
		// renderer's own instance.
		if(_lastQueue != renderQueue)
		{
			_lastQueue = renderQueue;

			foreach(Renderer renderer in _renderers )
			{
				renderer.material.renderQueue = _lastQueue;
			}
		}
	}
	
	void FixedUpdate () 
	{
		UpdateRenderQueue();
	}
}
