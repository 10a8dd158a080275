/*
 * Loads and drives the Spine model of a battle character, either a player character from the save
 * or an enemy NPC from game data. SetInfo chooses the data source and resolves the skeleton asset
 * path and skin. It hands them to the SKAnimController found in Init, starts the looping Idle
 * animation and marks the character ready. The animation methods forward to that controller.
 */
using UnityEngine;
using Spine;

public class FightCharacter : MonoBehaviour
{
	[HideInInspector]
	private Spine.Unity.SkeletonDataAsset _skData;

	public unitCharacter CharacterInfo { get; set; }
	public baseNpc NpcInfo { get; set; }
	public bool IsEnemy { get; private set; }

	protected SKAnimController mSKAnim { get; set; }
	public SKAnimController SKAnim { get { return mSKAnim; } }

	protected SpriteRenderer mShadow { get; set; }

	protected bool PartnerEnemy { get; set; }

	public bool IsReady { get; set; }

	void Awake()
	{
		Init();
	}

	/// <summary>
	/// Called from Awake. SetInfo and the animation methods rely on the controller and shadow
	/// cached here.
	/// </summary>
	public virtual void Init()
	{
		mSKAnim = GetComponent<SKAnimController>();
		mShadow = transform.GetTypeInChildren<SpriteRenderer>("Shadow");
	}

	/// <summary>
	/// For enemies, _id is an NPC id. Otherwise it is a character id in the save, whose NpcInfo
	/// supplies the model data.
	/// </summary>
	public void SetInfo(int _id, bool _isEnemy = false)
	{
		if (_skData != null)
			Resources.UnloadAsset(_skData);

		CharacterInfo = _isEnemy ? null : PlayerSave.Instance.GetCharacter(_id);
		NpcInfo = _isEnemy ? DataManager_Super.Instance.GetGameDataByID<baseNpc>(_id) : CharacterInfo.NpcInfo;
		IsEnemy = _isEnemy;
        // An enemy id whose remainder after dividing by 100000 is below 10000 loads from the Hero
        // folder: 205003 gives 5003 and goes to Hero, while 112345 gives 12345 and goes to
        // Monster. The four NPC ids in the check at the end of the class also force Hero.
        int _tempType = _id % 100000;
        PartnerEnemy = _isEnemy && (_tempType < 10000 || SpecialFuckingCase);
		string _folder = (_isEnemy && !PartnerEnemy) ? "SpineModules/Monster/" : "SpineModules/Hero/";
		if (SpecialFuckingCase) _folder = "SpineModules/Hero/";
		// skeleton[0] is the subfolder and skeleton[1] the asset name prefix.
		string _name = string.Format("{0}{1}/{2}_SkeletonData", _folder, NpcInfo.skeleton[0], NpcInfo.skeleton[1]);
		_skData = Resources.Load<Spine.Unity.SkeletonDataAsset>(_name);

        // The skin name comes from skeleton[2], except for id 130000, whose index into skeleton
        // comes from the current gem type.
        mSKAnim.SetSkeleton(_skData, NpcInfo.skeleton[_id.Equals(130000) ? MainInfo.Instance.GetGemTypeSkinIdx(BattleManager.Instance.CurGemType) : 2], 5);

		// Applies skeleton[3] as the skin only when that entry exists and the BecomeDeveloper
		// achievement value is at least 1121.
		if (CheckSkinCondition)
			mSKAnim.SetSkin(NpcInfo.skeleton[3]);

		mSKAnim.SetAnim("Idle", true);

		IsReady = true;
	} 

	public virtual void SetAnim(string _anim, bool _isLoop = false, float _speed = 1.0f, System.Action _onFinished = null)
	{
		mSKAnim.SetAnim(_anim, _isLoop, _speed, _onFinished);
	}

	/// <summary>
	/// Forwards unchanged to the controller's SetAnim, the same call SetAnim makes.
	/// </summary>
	public virtual void SetAnimCrossFade(string _anim, bool _isLoop = false, float _speed = 1.0f, System.Action _onFinished = null) {
		mSKAnim.SetAnim(_anim, _isLoop, _speed, _onFinished);
	}

    /// <summary>
    /// Passes a null skeleton to the controller. _skData stays loaded until the next SetInfo
    /// unloads it.
    /// </summary>
    public virtual void ClearSpine() {
        mSKAnim.SetSkeleton(null, string.Empty, 5);
    }

	public void SetShadowActive(bool _active)
	{
		mShadow.enabled = _active;
	}

    private bool SpecialFuckingCase => NpcInfo.id == 139006 || NpcInfo.id == 139007 ||
        NpcInfo.id == 139009 || NpcInfo.id == 132200;

    private bool CheckSkinCondition {
		get {
			baseNpc _npc = NpcInfo;
			if (_npc.skeleton.Length >= 4)
			{
				if (int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.BecomeDeveloper).ToStringForever()) >= 1121 )
					return true;
			}
			return false;
		}	
	}

}
