/*
 * Runs four side menus, each paired with a button by child index under "Btn" and "Menu". A click
 * toggles which menu is open and enables the component. Each FixedUpdate then asks every SideCtl
 * to play its open or close tweens, and the component disables itself again once no tween is
 * running. CloseForm closes them all, and new-item prompt flags are kept in MainCacheData under
 * the keys SidePrompt_1 to SidePrompt_4.
 */
using UnityEngine;

public class SideManager : MonoBehaviour {
	/// <summary>
	/// Drives one button/menu pair: a position tween on the button and an alpha tween on the menu,
	/// played forward to open and backward to close.
	/// </summary>
	private sealed class SideCtl{
		bool IsOpn;
		int EnCon;
		int BID;
		TweenPosition BtnTwnr;
		public TweenAlpha MnuTwnr;
		EventDelegate MnuTwnBk;
		public SideCtl(Transform _btn, Transform _mnu, int _bid){
			IsOpn = false;
			BID = _bid;
			BtnTwnr = _btn.GetComponent< TweenPosition >();
			MnuTwnr = _mnu.GetComponent< TweenAlpha >();
			_btn.gameObject.AddComponent< KFBtn >().onClick = delegate {Instance.BtnClick(BID);};
			// Runs when the closing fade finishes, so a closed menu ends up inactive.
			MnuTwnBk = new EventDelegate(delegate()
			                               {MnuTwnr.gameObject.SetActive(false);});
		}
		public void SetLang(){
			MnuTwnr.GetComponent< BaseForm >().SetLang();
		}
		public bool FxUpd(){
			if(Instance.NwOpnBid == BID){
				if(!IsOpn){
					IsOpn = true;
					GameObject SdMnu = MnuTwnr.gameObject;
					SdMnu.SetActive(true);
					SdMnu.GetComponent< BaseForm >().SetLang();
					// Drops the close callback left by an earlier close, so a menu reopened
					// mid-fade is not deactivated when its tween finishes.
					MnuTwnr.onFinished.Clear();
					BtnTwnr.Play(IsOpn);
					MnuTwnr.Play(IsOpn);
				}
			}else{
				if(IsOpn){
					ClosEvt();
				}
			}
			// Returns true once neither tween component is enabled, which is how the caller knows
			// the animation has ended.
			return ((!BtnTwnr.enabled) && !MnuTwnr.enabled);
		}
		public bool FosClos(){
			if(IsOpn){
				ClosEvt();
			}
			return ((!BtnTwnr.enabled) && !MnuTwnr.enabled);
		}
		void ClosEvt(){
			IsOpn = false;
			MnuTwnr.SetOnFinished(MnuTwnBk);
			BtnTwnr.Play(IsOpn);
			MnuTwnr.Play(IsOpn);
		}
	}
	public static SideManager Instance;
	SideCtl[] SideEvt;
	GameObject UIMask;
	GameObject[] BtnPrompt;
	bool FosClos;
	int NwOpnBid = -1;
	void Awake () {
		if(!Instance){
			Instance = this;
		}
		UIMask = transform.Find("UIMask").gameObject;
		Transform Btns = transform.Find("Btn");
		Transform Menus = transform.Find("Menu");
		int SideLen = 4;
		SideEvt = new SideCtl[SideLen];
		BtnPrompt = new GameObject[SideLen];
		for (int i = 0; i < SideEvt.Length; i++) {
			Transform Btn = Btns.GetChild(i);
			SideEvt[i] = new SideCtl(Btn, Menus.GetChild(i), i);
			BtnPrompt[i] = Btn.Find("NewItemPrompt").gameObject;
		}
	}
	void Start () {
		for (int i = 0; i < SideEvt.Length; i++) {
			// Activating each menu lets the components on it start; SideHero, for one, deactivates
			// its object again at the end of its Init.
			SideEvt[i].MnuTwnr.gameObject.SetActive(true);
			bool PromptActive = MainManager.Instance.MainCacheData.GetBool("SidePrompt_" + (i + 1));
			SetPrompt(i, PromptActive);
		}
	}
	void FixedUpdate () {
		bool FxFin = true;
		if(FosClos){
			for (int i = 0; i < SideEvt.Length; i++) {
				// Calling the control before the && keeps every control updating, even after one
				// reports it is still animating.
				FxFin = SideEvt[i].FosClos() && FxFin;
			}
			if(FxFin){
				enabled = FosClos = false;
			}
		}else{
			for (int i = 0; i < SideEvt.Length; i++) {
				FxFin = SideEvt[i].FxUpd() && FxFin;
			}
			if(FxFin){
				enabled = false;
			}
		}
	}
	void BtnClick(int _bid){
		// Clicking the open menu's button again gives -1 and closes it. For example, with menu 2
		// open, clicking 2 gives -1 and clicking 0 gives 0.
		NwOpnBid = (_bid != NwOpnBid) ? _bid : -1;
		if(!enabled){
			enabled = true;
		}
		if (NwOpnBid < 0) {
			UIMask.SetActive(false);
			BattleManager.Instance.SummonLaunchController.SetBtnActive(true);
		}
		else {
			UIMask.SetActive(true);
			BattleManager.Instance.SummonLaunchController.SetBtnActive(false);
		}
	}
	public void BtnOnClick(string BtnName){
		FosClos = false;
		switch(BtnName){
		case "hero": BtnClick(0); break;
		case "partner": BtnClick(1); break;
		case "summon": BtnClick(2); break;
		case "shop": BtnClick(3); break;
		}
	}
	public void UpDateNowMenu(){
		if(NwOpnBid >= 0){
			SideEvt[NwOpnBid].SetLang();
		}
	}
	public void CloseForm(){
		NwOpnBid = -1;
		FosClos = true;
		UIMask.SetActive(false);
		
		BattleManager.Instance.SummonLaunchController.SetBtnActive(true);
		
		if(!enabled){
			enabled = true;
		}
	}
	public void SetPrompt(int _idx, bool _active){
		BtnPrompt[_idx].SetActive(_active);
		MainManager.Instance.MainCacheData.SetBool("SidePrompt_" + (_idx + 1), _active);
	}
	public void SignPrompt(int _menuIdx, int _itemIdx){
		SetPrompt(_menuIdx , true);
		switch(_menuIdx){
		case 0: break;
		// Menus 1 and 2 also flag the item inside their own form; menus 0 and 3 only flag the side
		// button.
		case 1: SideEvt[_menuIdx].MnuTwnr.GetComponent< SidePartner >().SetPrompt(_itemIdx, true); break;
		case 2: SideEvt[_menuIdx].MnuTwnr.GetComponent< SideSummon >().SetPrompt(_itemIdx, true); break;
		case 3: break;
		}
	}
	public void UnsignPrompt(int _menuIdx){
		SetPrompt(_menuIdx , false);
	}
	public GameObject GetMenu(int _idx){
		return SideEvt[_idx].MnuTwnr.gameObject;
	}
	/// <summary>
	/// Returns the component of type T from the first menu that has one, or default when none does.
	/// </summary>
	public T GetMenu< T >(){
		T outVal = default(T);
		for (int i = 0; i < SideEvt.Length; i++) {
			outVal = SideEvt[i].MnuTwnr.GetComponent< T >();
			if(outVal != null)
				break;
		}
		return outVal;
	}
}
