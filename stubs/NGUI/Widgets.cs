// Stand-in for NGUI's widgets and panels (UIRect, UIWidget, UISprite, UITexture, UILabel, UIPanel, UIRoot, UIDrawCall): they keep what is set.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint { relative = 1f };
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint { relative = 1f };

	public abstract float alpha { get; set; }

	/// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
	public abstract Vector3[] worldCorners { get; }

	/// <summary>The nearest UIRect above this one.</summary>
	public UIRect parent
	{
		get { return transform.parent != null ? NGUITools.FindInParents<UIRect>(transform.parent.gameObject) : null; }
	}

	/// <summary>Anchors every side to t, filling it.</summary>
	public void SetAnchor(Transform t)
	{
		leftAnchor = new AnchorPoint { target = t };
		rightAnchor = new AnchorPoint { target = t, relative = 1f };
		bottomAnchor = new AnchorPoint { target = t };
		topAnchor = new AnchorPoint { target = t, relative = 1f };
	}

	// Parents and anchor targets are looked up when used; nothing is cached to reset.
	public void ResetAnchors() { }

	public void ParentHasChanged() { }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[NonSerialized]
	public UIDrawCall drawCall;

	public Color color { get; set; } = Color.white;
	public int width { get; set; } = 100;
	public int height { get; set; } = 100;
	public int depth { get; set; }
	public Pivot pivot { get; set; } = Pivot.Center;

	public override float alpha
	{
		get { return color.a; }
		set { Color c = color; c.a = Mathf.Clamp01(value); color = c; }
	}

	public Vector2 localSize { get { return new Vector2(width, height); } }

	/// <summary>Where the pivot sits in the rectangle: (0, 0) bottom-left to (1, 1) top-right.</summary>
	private Vector2 pivotOffset { get { return new Vector2((int)pivot % 3 * 0.5f, 1f - (int)pivot / 3 * 0.5f); } }

	public override Vector3[] worldCorners
	{
		get
		{
			float x0 = -pivotOffset.x * width, y0 = -pivotOffset.y * height, x1 = x0 + width, y1 = y0 + height;
			return new Vector3[] {
				transform.TransformPoint(new Vector3(x0, y0)), transform.TransformPoint(new Vector3(x0, y1)),
				transform.TransformPoint(new Vector3(x1, y1)), transform.TransformPoint(new Vector3(x1, y0)) };
		}
	}

	/// <summary>Places and sizes the widget from its anchors: each side at relative across its target, plus absolute.</summary>
	public void UpdateAnchors()
	{
		if (leftAnchor.target == null && rightAnchor.target == null && bottomAnchor.target == null && topAnchor.target == null) return;
		Vector3 pos = transform.localPosition;
		float left = Side(leftAnchor, true, pos.x - pivotOffset.x * width);
		float right = Side(rightAnchor, true, left + width);
		float bottom = Side(bottomAnchor, false, pos.y - pivotOffset.y * height);
		float top = Side(topAnchor, false, bottom + height);
		width = Mathf.RoundToInt(right - left);
		height = Mathf.RoundToInt(top - bottom);
		transform.localPosition = new Vector3(Mathf.Lerp(left, right, pivotOffset.x), Mathf.Lerp(bottom, top, pivotOffset.y), pos.z);
	}

	// A side in the parent's space; unanchored sides keep their current place.
	private float Side(AnchorPoint a, bool horizontal, float current)
	{
		if (a.target == null) return current;
		UIRect rect = a.target.GetComponent<UIRect>();
		Vector3[] c = rect != null ? rect.worldCorners : new Vector3[] { a.target.position, a.target.position, a.target.position, a.target.position };
		Transform p = transform.parent;
		Vector3 min = p != null ? p.InverseTransformPoint(c[0]) : c[0];
		Vector3 max = p != null ? p.InverseTransformPoint(c[2]) : c[2];
		return (horizontal ? Mathf.Lerp(min.x, max.x, a.relative) : Mathf.Lerp(min.y, max.y, a.relative)) + a.absolute;
	}
}

public class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally }

	private float mFillAmount = 1f;

	public Flip flip { get; set; }

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UISprite : UIBasicSprite
{
	private UISpriteData mSprite;

	public UIAtlas atlas { get; set; }
	public string spriteName { get; set; }

	/// <summary>Looks the sprite up again in its atlas, after the atlas's data changed.</summary>
	public void RefreshSprite()
	{
		mSprite = atlas != null ? atlas.GetSprite(spriteName) : null;
	}
}

public class UITexture : UIBasicSprite { }

public class UILabel : UIWidget
{
	public string text { get; set; } = string.Empty;
	public Color effectColor { get; set; } = Color.black;
	public int fontSize { get; set; } = 16;
}

public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	public OnClippingMoved onClipMove;
	private Vector2 mClipOffset;
	private float mAlpha = 1f;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth { get; set; }

	/// <summary>The clipping area in the panel's space: centre (x, y) and size (z, w).</summary>
	public Vector4 baseClipRegion { get; set; }

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset == value) return;
			mClipOffset = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector4 r = baseClipRegion;
			float x0 = r.x + mClipOffset.x - r.z * 0.5f, y0 = r.y + mClipOffset.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
			return new Vector3[] {
				transform.TransformPoint(new Vector3(x0, y0)), transform.TransformPoint(new Vector3(x0, y1)),
				transform.TransformPoint(new Vector3(x1, y1)), transform.TransformPoint(new Vector3(x1, y0)) };
		}
	}
}

public class UIRoot : MonoBehaviour
{
	public bool fitHeight;
}

public class UIDrawCall : MonoBehaviour
{
	public int renderQueue;
}
