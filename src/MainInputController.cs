/*
 * Forwards each press-down to BattleManager.DoPress with this controller's index, unpausing the
 * fight first during tutorial teaching.
 */
using UnityEngine;
using Tutorial;

public class MainInputController : MonoBehaviour {

    public int InputControllerIndex = 1;

    private void OnPress(bool _isPress)
    {
        if (!_isPress)
        {
            return;
        }

        if (TutorialManager.instance.isTeaching)
        {
            BattleManager.IsPauseFight = false;
        }

        BattleManager.Instance.DoPress(InputControllerIndex);
    }
}
