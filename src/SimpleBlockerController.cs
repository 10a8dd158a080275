/*
 * Toggles a blocker's fade tween and, when IsBlur is set, the blur effect found under the parent
 * object.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class SimpleBlockerController : MonoBehaviour
{
	public bool IsBlur = false;

	private BlurOptimized MBlur;
	private TweenAlpha MTween;

	void Awake()
	{
        var blocker = transform.parent.gameObject;
        MBlur = !blocker.GetComponentInChildren<BlurOptimized>() ? null : blocker.GetComponentInChildren<BlurOptimized>();
        MTween = !GetComponent<TweenAlpha>() ? null : GetComponent<TweenAlpha>();
    }
	
	public void TurnOn()
	{
		Set(true);
	}

	public void TurnOff()
	{
		Set(false);
	}

	public void Set (bool _active)
	{
		if (IsBlur)
		{
			MBlur.enabled = _active;
		}
		// Plays the alpha tween forward when turning on and in reverse when turning off.
		MTween.Play(_active);
	}
}
