// Stand-in for NGUI's input side (UICamera, UIButton, UIEventTrigger, UIInput, UIProgressBar, UIScrollBar): touches arrive as the messages UICamera sends.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>The camera of the event being handled; here the UI camera, as every event is a UI touch.</summary>
	public static Camera currentCamera;
	/// <summary>Where the last touch hit, in world space (the player sets it with a touch).</summary>
	public static Vector3 lastWorldPosition;

	private static UICamera mFirst;

	public static Camera mainCamera { get { return mFirst != null ? mFirst.GetComponent<Camera>() : null; } }

	/// <summary>Touches here are single messages sent by the player, so UICamera holds no object pressed.</summary>
	public static bool IsPressed(GameObject go) { return false; }

	private void Awake()
	{
		if (mFirst == null) mFirst = this;
		if (currentCamera == null) currentCamera = GetComponent<Camera>();
	}
}

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>A disabled button ignores clicks.</summary>
	public bool isEnabled { get; set; } = true;
	public string normalSprite { get; set; }

	private void OnClick()
	{
		if (enabled && isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onDragOver = new List<EventDelegate>();
	public List<EventDelegate> onDragOut = new List<EventDelegate>();

	private void OnPress(bool pressed)
	{
		if (enabled) EventDelegate.Execute(pressed ? onPress : onRelease);
	}

	private void OnClick()
	{
		if (enabled) EventDelegate.Execute(onClick);
	}

	private void OnDragOver(GameObject go)
	{
		if (enabled) EventDelegate.Execute(onDragOver);
	}

	private void OnDragOut(GameObject go)
	{
		if (enabled) EventDelegate.Execute(onDragOut);
	}
}

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private string mValue = string.Empty;
	private bool mSelected;
	private Action mOnSelect;

	public string defaultText { get; set; }

	/// <summary>The text typed; a change runs onChange.</summary>
	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? string.Empty;
			if (mValue == value) return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}

	/// <summary>Selecting the field (a touch, or true set here) runs the action given to SetSelectEvent.</summary>
	public bool isSelected
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			mSelected = value;
			if (value && mOnSelect != null) mOnSelect();
		}
	}

	/// <summary>The action run each time the field becomes selected.</summary>
	public void SetSelectEvent(Action onSelect) { mOnSelect = onSelect; }

	private void OnPress(bool pressed)
	{
		if (pressed && enabled) isSelected = true;
	}
}

public class UIProgressBar : MonoBehaviour
{
	private float mValue;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UIScrollBar : UIProgressBar { }
