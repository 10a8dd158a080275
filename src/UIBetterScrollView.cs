/*
 * Switches children of a scroll view's content object on or off, so that only those near the
 * panel's clipped area stay active. Start caches the enclosing panel and scroll view, collects and
 * sorts the children, and runs one culling pass. It then hooks the panel's clip-move callback so
 * that each scroll runs WrapContent again. WrapContent reads the panel, transform and child list
 * cached by CacheScrollView, so that method must run first. Children are compared along one axis
 * only, chosen from the scroll view's movement.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Better Scroll View")]
public class UIBetterScrollView : MonoBehaviour
{
	private Transform mTrans;
	private UIPanel mPanel;
	private UIScrollView mScroll;
	private bool mHorizontal;

	public int itemSize = 100;
	public bool cullContent = true;

	private BetterList<Transform> mChildren = new BetterList<Transform>();

	protected virtual void Start()
	{
		this.SortBasedOnScrollMovement();
		this.WrapContent();

		if (mScroll != null)
		{
			// Assignment replaces any handler already set on onClipMove instead of adding to it.
			mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
			// Turns on the scroll view's setting that keeps its content restricted within the
			// panel.
			mScroll.restrictWithinPanel = true;
		}
	}

	protected virtual void OnMove(UIPanel panel)
	{
		this.WrapContent();
	}
	[ContextMenu("Sort Based on Scroll Movement")]
	public void SortBasedOnScrollMovement()
	{
		// Leaves the child list unchanged when there is no scroll view, or when its movement is
		// neither purely horizontal nor vertical.
		if (!this.CacheScrollView())
			return;
		this.mChildren.Clear();
		for (int index = 0; index < this.mTrans.childCount; ++index)
			this.mChildren.Add(this.mTrans.GetChild(index));

		if (mHorizontal)
			this.mChildren.Sort(new BetterList<Transform>.CompareFunc(UIGrid.SortHorizontal));
		else
			this.mChildren.Sort(new BetterList<Transform>.CompareFunc(UIGrid.SortVertical));
	}

	[ContextMenu("Sort Alphabetically")]
	public void SortAlphabetically()
	{
		if (!this.CacheScrollView())
			return;
		this.mChildren.Clear();
		for (int index = 0; index < this.mTrans.childCount; ++index)
			this.mChildren.Add(this.mTrans.GetChild(index));
		this.mChildren.Sort(new BetterList<Transform>.CompareFunc(UIGrid.SortByName));
	}

	protected bool CacheScrollView()
	{
		this.mTrans = this.transform;
		this.mPanel = NGUITools.FindInParents<UIPanel>(this.gameObject);
		this.mScroll = this.mPanel.GetComponent<UIScrollView>();
		if (this.mScroll == null)
			return false;
		if (this.mScroll.movement == UIScrollView.Movement.Horizontal)
		{
			this.mHorizontal = true;
		}
		else
		{
			if (this.mScroll.movement != UIScrollView.Movement.Vertical)
				return false;
			this.mHorizontal = false;
		}
		return true;
	}

	public void WrapContent()
	{
		// Panel corners are moved into this object's local space so they can be compared with
		// child local positions; the midpoint of opposite corners 0 and 2 is the clip centre.
		var corners = this.mPanel.worldCorners;
		for(var i = 0; i<4; i++)
		{
			var temp = corners[i];
			temp = this.mTrans.InverseTransformPoint(temp);
			corners[i] = temp;
		}

		Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

		if (this.mHorizontal)
		{
			// The kept band reaches one itemSize past each edge. Example: local corners at x -200
			// and 200 with itemSize 100 keep items whose offset lies strictly between -300 and
			// 300.
			float num = corners[0].x - (float)this.itemSize;
			float num2 = corners[2].x + (float)this.itemSize;
			for (int index = 0; index < this.mChildren.size; ++index)
			{
				Transform item		= this.mChildren[index];
				var totem			= item.localPosition;
				float num3			= totem.x - center.x;
				if (this.cullContent)
				{
					// Adds the panel's clip offset and subtracts this object's own local position,
					// so the item offset is measured against where the panel is currently
					// scrolled.
					num3 += this.mPanel.clipOffset.x - this.mTrans.localPosition.x;
					// A pressed item is not switched, so an item under the pointer is never
					// deactivated during a press.
					if (!UICamera.IsPressed(item.gameObject))
					{
						NGUITools.SetActive(item.gameObject, num3 > num && num3 < num2, false);
					}
				}
			}
		}
		else
		{
			float num = corners[0].y - (float)this.itemSize;
			float num2 = corners[2].y + (float)this.itemSize;
			for (int index = 0; index < this.mChildren.size; ++index)
			{
				Transform item		= this.mChildren[index];
				var temp			= item.localPosition;
				float num3			= temp.y - center.y;
				if (this.cullContent)
				{
					num3 += this.mPanel.clipOffset.y - this.mTrans.localPosition.y;
					if (!UICamera.IsPressed(item.gameObject))
					{
						NGUITools.SetActive(item.gameObject, num3 > num && num3 < num2, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Empty hook for subclasses; nothing in this class calls it.
	/// </summary>
	protected virtual void UpdateItem(Transform item, int index)
	{
	}
}
