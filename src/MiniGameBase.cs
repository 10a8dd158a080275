/*
 * The shared life cycle of the minigames. Start waits for quanoRexManager to be ready, then runs
 * the subclass OnStart (which sets inputName, id and index first), builds three result rows and
 * loads the score thresholds and gold rewards for id. Appear shows the game and calls InitGame.
 * GameOver calls ResetGame and CalculateResult, shows the score, works out the tiers reached and
 * runs the result animation. OnResultLeave pays out new-record gold and saves the tier.
 */
using System;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using MEC;
using System.Collections.Generic;

public class MiniGameBase : MonoBehaviour {
	/// <summary>
	/// Added to every final score after CalculateResult.
	/// </summary>
	[SerializeField] int testScore;
	[SerializeField] protected GameObject ResultObj, ScoreObj;
	protected string inputName;
	Transform scoreStr;
	GameObject achieveList;
	UIWidget[] achieveRows;
	UILabel goldInfo;
	GameObject leavePanel;
	GameObject MiniGame_Input;

	/// <summary>
	/// Gold carried by each coin icon in OnResultLeave. It can be rewritten there when the coin
	/// count is capped.
	/// </summary>
	protected int Score, goldAmount = 20;
	protected bool isStart, isOver;
	int curMaxLevel, startLevel, curLevel, goldGet, goldCount;
	bool isNewRecord, isShowRecord;
	List<int> scoreList, rewardList;
	Vector3[] rowPos;

	protected int id, index;

	#region init
	void Start(){
		Timing.RunCoroutine(Init());
	}

	IEnumerator<float> Init(){
		// Polls every 0.1 s until the manager is ready.
		while(!quanoRexManager.isReady){
			yield return Timing.WaitForSeconds(0.1f);
		}
		OnStart();
		LoadData();
		transform.localPosition = Vector3.zero;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// ResultObj must contain AchieveList with a Row template, plus GoldInfo and LeavePanel. The
	/// three copies sit 75 units apart, starting at the template's y.
	/// </summary>
	protected virtual void OnStart(){
		scoreStr = ScoreObj.transform.parent;
		achieveList = ResultObj.transform.Find("AchieveList").gameObject;
		achieveRows = new UIWidget[3];
		rowPos = new Vector3[3];

		GameObject _copyRow = achieveList.transform.Find("Row").gameObject;
		Vector3 _vector3 = Vector3.zero;
		for(int _for = 0;_for < achieveRows.Length;_for ++){
			achieveRows[_for] = NGUITools.AddChild(achieveList, _copyRow).GetComponent<UIWidget>();
			_vector3.y = _copyRow.transform.localPosition.y - 75*_for;
			achieveRows[_for].transform.localPosition = _vector3;
			achieveRows[_for].alpha = 0.4f;	
			rowPos[_for] = _vector3;
		}

		goldInfo = ResultObj.transform.Find("GoldInfo").GetComponent<UILabel>();
		leavePanel = ResultObj.transform.Find("LeavePanel").gameObject;

		// inputName is a key into OtherEObjsIdx, so subclasses must set it before calling this
		// method.
		MiniGame_Input = quanoRexManager.Instance.OtherEObjs[quanoRexManager.Instance.OtherEObjsIdx[inputName]].InputTrigger.gameObject;

		_copyRow.SetActive(false);
	}

	protected void LoadData(){
		var recordData = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoGameReward>(id);
		scoreList = new List<int>();
		rewardList = new List<int>();
		for(int _for = 0; _for < recordData.Count; _for ++){
			scoreList.Add(recordData[_for].score);
			rewardList.Add(recordData[_for].goldReward);
		}
	}
	#endregion init

	#region start
	public virtual void Appear(){
		gameObject.SetActive(true);
		quanoRexManager.Instance.MainUIPanel.gameObject.SetActive(false);
		InitGame();
	}

	protected virtual void InitGame(){
		isStart = true;
		isOver = false;
		Score = 0;
		scoreStr.transform.localPosition = Vector3.one;
		for(int _for = 0;_for < achieveRows.Length;_for ++){
			achieveRows[_for].alpha = 0.5f;
			achieveRows[_for].transform.localPosition = rowPos[_for];
		}
		ResultObj.SetActive(false);
		achieveList.SetActive(false);
		goldInfo.gameObject.SetActive(false);
		leavePanel.SetActive(false);
	}
	#endregion start

	#region end
	public virtual IEnumerator<float> GameOver(int Result = 0){
		// The guard makes repeated calls, such as several trigger hits, end the round only once.
		if(!isStart || isOver){
			yield break;
		}
		isStart = false;
		isOver = true;
		ResetGame();
		// A nonzero Result adds a one-second pause before scoring.
		if(Result != 0){
			yield return Timing.WaitForSeconds(1f);
		}
		CalculateResult();
		Score += testScore;
		ResultObj.SetActive(true);
		ScoreObj.GetComponent<UILabel>().text = Score.ToString();
		yield return Timing.WaitForSeconds(1f);
		LoadAchieveInfo();
		Timing.RunCoroutine(ResultAnim());
	}

	protected virtual void ResetGame(){
		
	}
	protected virtual void CalculateResult(){
		
	}

	IEnumerator<float> ResultAnim(){
		leavePanel.SetActive(true);
		scoreStr.transform.DOLocalMoveY(315, 0.5f).SetEase (Ease.OutQuad).OnComplete (()=>{
			achieveList.SetActive(true);
			for(int _for = 0;_for < achieveRows.Length;_for ++){
				// Rows for tiers already saved are shown at full alpha, and curLevel advances past
				// them before the new-record animation starts.
				if(curLevel - PlayerSave.Instance.Info.valvatecGameReward[index].getRewardLv < 0){
					achieveRows[_for].alpha = 1;
					curLevel ++;
				}else{
					break;
				}
			}
		});
		yield return Timing.WaitForSeconds(1f);
		if(isNewRecord){
			PlayScoreAnim();
			// Waits until PlayScoreAnim clears isShowRecord after its last tier.
			while(isShowRecord){
				yield return Timing.WaitForSeconds(0.5f);
			}
			goldInfo.text = string.Format("New Record!\nGet {0} Golds", goldGet);
			goldInfo.gameObject.SetActive(true);
		}else{
			goldInfo.text = string.Format("Exit");
			goldInfo.gameObject.SetActive(true);
		}
	}

	void RowControl(){

	}

	/// <summary>
	/// Blinks the current tier row for 5 yoyo loops of 0.2 s, then advances curLevel. It stops and
	/// clears isShowRecord at curMaxLevel. Past three rows, the row in the top slot moves to the
	/// bottom with the next tier while the others slide up, and the method calls itself again.
	/// </summary>
	void PlayScoreAnim(){
		isShowRecord = true;
		// Maps the current tier to a row index, wrapping around the three rows.
		int _val = curLevel - startLevel;
		while(_val >= achieveRows.Length){
			_val -= achieveRows.Length;
		}
		DOTween.To ((System.Single x) => {
			achieveRows[_val].alpha = x;
		}, 0.5f, 1f, 0.2f).SetLoops(5, LoopType.Yoyo).OnComplete (()=>{
			curLevel ++;
			if(curLevel >= curMaxLevel){
				isShowRecord = false;
				return;
			}
			if(curLevel - startLevel >= achieveRows.Length){
				int _whatTop = 0;
				for(int _for = 0;_for < achieveRows.Length;_for ++){
					// Finds the row in the top slot by comparing its position with rowPos[0].
					if(achieveRows[_for].transform.localPosition == rowPos[0]){
						achieveRows[_for].gameObject.SetActive(false);
						achieveRows[_for].transform.localPosition = rowPos[2];
						LoadSingleAchieveInfo(achieveRows[_for], curLevel);
						_whatTop = _for;
					}
				}
				for(int _for = 0;_for < achieveRows.Length;_for ++){
					int _val2 = _whatTop+_for;
					if(_val2 >= achieveRows.Length)
						_val2 -= achieveRows.Length;
					if(_val2 == _whatTop)
						continue;
					if(_for == achieveRows.Length-1){
						achieveRows[_val2].transform.DOLocalMoveY(rowPos[_for-1].y, 0.5f).OnComplete (()=>{
							achieveRows[_whatTop].gameObject.SetActive(true);
							PlayScoreAnim();
						});
					}else{
						achieveRows[_val2].transform.DOLocalMoveY(rowPos[_for-1].y, 0.5f);
					}
				}
				return;
			}
			PlayScoreAnim();
		});
	}
	#endregion end

	#region other
	public virtual void OnTouch(){
		
	}

	public void OnResultLeave(){
        if (isNewRecord){
			// Example: goldGet 110 with 20 per coin gives 5, and 6 coins fly. The first callback
			// pays 110 - 100 = 10 and each later one pays 20. Above 10 coins, 300 becomes 9 coins
			// of 30 each, paid over 10 flights.
			goldCount = goldGet / goldAmount;
			if(goldCount > 10){
				goldCount = 9;
				goldAmount = goldGet / (goldCount + 1);
			}
			quanoRexManager.Instance.MoneyController.GetComponent<UIWidget>().alpha = 1;
			CurveAnimController.StartCurveAnim(quanoRexManager.Instance.MoneyController.GoldPicTrans.gameObject, 0.8f, goldCount+1, MiniGame_Input.transform, quanoRexManager.Instance.MoneyController.GoldPicTrans, ()=>{
				int _val = goldGet - (goldCount * goldAmount);
				goldGet -= _val;
				goldCount --;
				PlayerSave.Instance.AddGold(_val);
			});
            DOTween.To((System.Single x) => {
                quanoRexManager.Instance.MoneyController.GetComponent<UIWidget>().alpha = x;
            }, 1f, 0, 0.5f).SetDelay(2);
			SaveInfo();
		}
        gameObject.SetActive(false);
        quanoRexManager.Instance.MainUIPanel.gameObject.SetActive(true);
    }

	public virtual void OnExit(){
		ResetGame();
		gameObject.SetActive(false);
		quanoRexManager.Instance.MainUIPanel.gameObject.SetActive(true);
	}

	void SaveInfo(){
		if(!isNewRecord){
			return;
		}
		PlayerSave.Instance.Info.valvatecGameReward[index].id = id;
		// Saves the highest tier reached, which LoadAchieveInfo reads back next time.
		PlayerSave.Instance.Info.valvatecGameReward[index].getRewardLv = curMaxLevel;
	}

	void LoadAchieveInfo(){
		UILabel _numLabel = null, _goldLabel = null;
		int _val = PlayerSave.Instance.Info.valvatecGameReward[index].getRewardLv;
		// Rows start one tier below the saved one, clamped so three rows fit. With 5 thresholds
		// and a saved tier of 5, 4 becomes 2.
		if(_val == 0){
			startLevel = _val;
		}else{
			startLevel = _val-1;
			if((scoreList.Count - startLevel) < 3){
				startLevel = scoreList.Count - 3;
			}
		}
		curLevel = startLevel;
		for(int _for = 0;_for < achieveRows.Length;_for ++){
			_numLabel = achieveRows[_for].transform.Find("RecordNum").GetComponent<UILabel>();
			_numLabel.text = scoreList[startLevel+_for].ToString();
			_goldLabel = achieveRows[_for].transform.Find("GoldNum").GetComponent<UILabel>();
			_goldLabel.text = rewardList[startLevel+_for].ToString();
		}

		curMaxLevel = 0;
		// Counts every threshold the score meets. A count above the saved tier is a new record.
		for(int _for = 0; _for < scoreList.Count;_for ++){
			if(Score >= scoreList[_for]){
				curMaxLevel ++;
			}
		}
		if(curMaxLevel > _val){
			isNewRecord = true;
		}else{
			isNewRecord = false;
		}

		goldGet = 0;
		// Sums the rewards only for tiers between the saved tier and the new one.
		for(int _for = _val; _for < curMaxLevel; _for ++){
			goldGet += rewardList[_for];
		}
	}

	/// <summary>
	/// Refills a recycled row with the labels of tier index.
	/// </summary>
	void LoadSingleAchieveInfo(UIWidget row, int index){
		UILabel _numLabel = null, _goldLabel = null;
		_numLabel = row.transform.Find("RecordNum").GetComponent<UILabel>();
		_numLabel.text = scoreList[index].ToString();
		_goldLabel = row.transform.Find("GoldNum").GetComponent<UILabel>();
		_goldLabel.text = rewardList[index].ToString();
	}
	#endregion other
}
