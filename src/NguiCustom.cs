/*
 * Pushes draw-order settings onto this GameObject's renderer in the editor and at runtime.
 * RendererSorter copies a sorting layer and order to its own MeshRenderer. The two queue
 * components write a render queue into the shared material, either a fixed value or one taken from
 * an NGUI widget's draw call.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class RendererSorter : MonoBehaviour
{
	private readonly List<MeshRenderer> _allRenderers = new List<MeshRenderer>();
	
	public int	sortingOrder;
	public string[] sortingLayers;
	public string sortingLayer			= "Default";

	private void Awake()
	{
		GetAllRenderers();
		SetRenderingLayerProperties();
	}

	private void SetRenderingLayerProperties()
	{
		foreach (MeshRenderer t in _allRenderers)
		{
			t.sortingLayerName	= sortingLayer;
			t.sortingOrder		= sortingOrder;
		}
	}

	public void UpdateSortingLayer(string _sortingLayer, int _sortingOrder)
	{
		sortingLayer		= _sortingLayer;
		sortingOrder		= _sortingOrder;
		SetRenderingLayerProperties();
	}

	private void GetAllRenderers()
	{
		// Only the MeshRenderer on this same GameObject is collected, not those on children.
		_allRenderers.Add(gameObject.GetComponent<MeshRenderer>());
	}
}

[ExecuteInEditMode]
public class SZUIRenderQueue : MonoBehaviour
{
	public int renderQueue = 3000;  
	public bool runOnlyOnce = false;

	private void Start()
	{
		// Applies the queue once before the first frame, so it takes effect without waiting for
		// the first Update.
		Update();
	}

	private void Update()
	{
		if (GetComponent<Renderer>() != null)
			if (GetComponent<Renderer>().sharedMaterial != null)
				GetComponent<Renderer>().sharedMaterial.renderQueue = renderQueue;
		// In edit mode the component keeps updating whatever runOnlyOnce says.
		if (runOnlyOnce && Application.isPlaying)
			enabled = false;
	}
}

[ExecuteInEditMode]
class SZUIRenderQueueToWidget : MonoBehaviour 
{
	public UIWidget widget;
	public bool runOnlyOnce = false;

	public int rendererQOffset = 3000;

	private void Update()
	{
		var rr = GetComponent<Renderer>();

		if (widget == null)
		{
			widget = GetComponent<UIWidget>();
		}

		if (widget != null && widget.drawCall != null && rr != null)
		{
			// Example: a draw call at queue 3000 with the default offset 3000 gives 6000; an
			// offset of -3000 gives 0, which the check below skips.
			var q = widget.drawCall.renderQueue + rendererQOffset;
			if (q > 0)
				rr.sharedMaterial.renderQueue = q;
		}

		if (runOnlyOnce && Application.isPlaying)
		{
			enabled = false;
		}
	}
}
