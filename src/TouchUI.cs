/*
 * Forwards NGUI press and drag events on this object to quanoRexManager.
 */
using UnityEngine;
using MEC;
using UnityEngine.SceneManagement;

public class TouchUI : MonoBehaviour {

	void OnPress(bool isDown){
		quanoRexManager.Instance.DoPress(isDown);
	}

	void OnDrag(Vector2 delta){
		quanoRexManager.Instance.DoDrag(delta);
	}
}
