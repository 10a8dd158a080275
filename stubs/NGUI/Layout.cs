// Stand-in for NGUI's layout and scrolling (UIGrid, UITable, UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel, UIWrapContent, UISpriteAnimation).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }

	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	public static int SortByName(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }

	/// <summary>The grid's children, in order.</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++) list.Add(transform.GetChild(i));
		return list;
	}

	/// <summary>Places the active children in cells, line by line (maxPerLine per line, 0 = one line).</summary>
	public void Reposition()
	{
		int n = 0;
		foreach (Transform t in GetChildList())
		{
			if (!t.gameObject.activeSelf) continue;
			int a = maxPerLine > 0 ? n % maxPerLine : n, b = maxPerLine > 0 ? n / maxPerLine : 0;
			float x = arrangement == Arrangement.Horizontal ? a * cellWidth : b * cellWidth;
			float y = arrangement == Arrangement.Horizontal ? -b * cellHeight : -a * cellHeight;
			t.localPosition = new Vector3(x, y, t.localPosition.z);
			n++;
		}
	}
}

public class UITable : MonoBehaviour
{
	/// <summary>Stacks the active children downwards, each by its widget's height.</summary>
	public void Reposition()
	{
		float y = 0f;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
			UIWidget w = t.GetComponent<UIWidget>();
			y -= w != null ? w.height : 0;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical }

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public bool restrictWithinPanel = true;
	public OnDragNotification onDragStarted;
	public OnDragNotification onMomentumMove;
	public OnDragNotification onStoppedMoving;

	private Vector2 mMoved;
	private bool mDragging;

	/// <summary>Back to where the content stood before it was dragged.</summary>
	public void ResetPosition()
	{
		MoveRelative(-mMoved);
	}

	// A finger on the view: release ends a drag (no momentum here) and centres on a child when it has a UICenterOnChild.
	internal void Press(bool pressed)
	{
		if (pressed || !mDragging) return;
		mDragging = false;
		UICenterOnChild center = GetComponent<UICenterOnChild>();
		if (center != null && center.enabled) center.Recenter();
		if (onMomentumMove != null) onMomentumMove();
		if (onStoppedMoving != null) onStoppedMoving();
	}

	internal void Drag(Vector2 delta)
	{
		if (movement == Movement.Horizontal) delta.y = 0f;
		else if (movement == Movement.Vertical) delta.x = 0f;
		if (!mDragging)
		{
			mDragging = true;
			if (onDragStarted != null) onDragStarted();
		}
		MoveRelative(delta);
	}

	// The content moves by delta, the clipping the other way, as NGUI scrolls.
	internal void MoveRelative(Vector2 delta)
	{
		mMoved += delta;
		transform.localPosition += new Vector3(delta.x, delta.y);
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.clipOffset -= delta;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	private UIScrollView mScroll;

	/// <summary>The view this object drags: the one in its parents unless one is set.</summary>
	public UIScrollView scrollView
	{
		get { return mScroll != null ? mScroll : (mScroll = NGUITools.FindInParents<UIScrollView>(gameObject)); }
	}

	private void OnPress(bool pressed)
	{
		if (enabled && scrollView != null) scrollView.Press(pressed);
	}

	private void OnDrag(Vector2 delta)
	{
		if (enabled && scrollView != null) scrollView.Drag(delta);
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;

	/// <summary>Moves the scroll view so the active child nearest the panel's centre sits on it, then runs onCenter.</summary>
	internal void Recenter()
	{
		UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
		UIPanel panel = view != null ? view.GetComponent<UIPanel>() : null;
		if (panel == null) return;
		Vector3[] c = panel.worldCorners;
		Vector3 centre = panel.transform.InverseTransformPoint((c[0] + c[2]) * 0.5f);
		Transform best = null;
		Vector3 offset = Vector3.zero;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			Vector3 d = panel.transform.InverseTransformPoint(t.position) - centre;
			if (best == null || d.sqrMagnitude < offset.sqrMagnitude) { best = t; offset = d; }
		}
		if (best == null) return;
		view.MoveRelative(new Vector2(view.movement == UIScrollView.Movement.Vertical ? 0f : -offset.x, view.movement == UIScrollView.Movement.Horizontal ? 0f : -offset.y));
		if (onCenter != null) onCenter(best.gameObject);
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
}

public class UIWrapContent : MonoBehaviour
{
	// The order only matters to wrapping items while scrolling with momentum, which this stand-in has none of.
	public void SortBasedOnScrollMovement() { }
}

public class UISpriteAnimation : MonoBehaviour { }
