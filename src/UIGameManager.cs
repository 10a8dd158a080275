/*
 * Holds scene-level UI: Awake publishes the static instance and caches the cut-scene panel and its
 * partner cut-scene widget. The offline reward popup follows a show-then-resolve flow:
 * SetOfflineResources shows it with blur when the cached crystal amount is positive;
 * GetOfflineResources claims the buffed amount and zeroes the cache, while HideOfflineResources
 * only closes it. Both resolutions clear the battle wait flag. UpdateAchieveUI refreshes
 * achievements only while that panel is active.
 */
using UnityEngine;

public class UIGameManager : MonoBehaviour
{
	public static UIGameManager Instance;

	[SerializeField]
	private GameObject OfflineResources;

	[SerializeField]
	private AchieveUI AchieveUI_SuperScript;

	[HideInInspector]
	public Transform CutScene_Panel;

	[HideInInspector]
	public GetPartnerCutScene GetPartnerCutScene;

	private void Awake()
	{
		Instance = this;
		CutScene_Panel = GameObject.Find("CutScene_Panel").transform;
		GetPartnerCutScene = GeneralUtility.GetTypeInChildren<GetPartnerCutScene>(CutScene_Panel, "GetPartnerWidget");
	}

	public void SetOfflineResources()
	{
		// Without a cached amount the popup is left in whatever state it had.
		if (!MainManager.Instance.MainCacheData.HasKey("OfflineCrystal"))
		{
			return;
		}
		SuperBigNum offlineCrystal = new SuperBigNum(MainManager.Instance.MainCacheData.GetString("OfflineCrystal"));
		float rate = 1f;
		bool hasCrystal = offlineCrystal > SuperBigNum.Zero;
		OfflineResources.SetActive(hasCrystal);
		if (hasCrystal)
		{
			UIManager.Instance.ScreenBlurEffect.SetActive(true);
		}
		if (hasCrystal)
		{
			Transform transform = OfflineResources.transform;
			transform.Find("Title").GetComponent<UILabel>().text = MainInfo.GetLang("msg_000043");
			transform.Find("Get").GetComponent<UILabel>().text = MainInfo.GetLang("common_000017");
			// Rate is 1 here, so the popup shows the raw cached amount; the offline buff is
			// applied only when claiming.
			transform.Find("CrystalAmount").GetComponent<UILabel>().text = (offlineCrystal * rate).ToString();
			transform.Find("Spark_01_1").GetComponent<ParticleSystem>().Play();
		}
	}

	public void GetOfflineResources()
	{
		SuperBigNum offlineCrystal = new SuperBigNum(MainManager.Instance.MainCacheData.GetString("OfflineCrystal"));
		float rate = 1f;
		rate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.OfflineCrystalFall);
		offlineCrystal *= rate;
		BattleManager.Instance.ExpCrystalController.RunCrystalAnim(25, offlineCrystal * 0.04f, 1);
		// Zeroing the cache makes the next SetOfflineResources hide the popup instead of offering
		// the same crystals again.
		MainManager.Instance.MainCacheData.SetString("OfflineCrystal", SuperBigNum.Zero.ToStringForever());
		OfflineResources.SetActive(false);
		UIManager.Instance.ScreenBlurEffect.SetActive(false);
		BattleManager.Instance.OfflineResourcesWaiting = false;
		BattleManager.Instance.AllHerosIdle();
	}

	public void HideOfflineResources()
	{
		OfflineResources.SetActive(false);
		UIManager.Instance.ScreenBlurEffect.SetActive(false);
		// Unlike claiming, this keeps the cached amount and does not send heroes idle.
		BattleManager.Instance.OfflineResourcesWaiting = false;
	}

	public void UpdateAchieveUI()
	{
		// Skips the refresh while the achievement panel is hidden.
		if (AchieveUI_SuperScript.gameObject.activeSelf)
		{
			AchieveUI_SuperScript.SetInfo();
		}
	}
}
