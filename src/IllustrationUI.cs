/*
 * Builds a grid of NPC portrait slots from the baseNpc game data and marks each slot unlocked or
 * locked from the player's saved illustrations. Init runs once and fills three parallel lists: the
 * slot objects, their icon sprites and their colliders. SetInfo later writes into these lists by
 * position. Each slot is named "NPC" plus a three-digit number, which NPCBtn parses and passes to
 * IllustrationViewUI as its form value.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class IllustrationUI : BaseForm
{
	[SerializeField]
	private GameObject EX_NPC;

	[SerializeField]
	private UIGrid Grid;

	[SerializeField]
	private UILabel[] LabelArray;

	[SerializeField]
	private GameObject MainCam;

	private List<baseNpc> NPCData;

	private List<GameObject> NPCs;

	private List<UISprite> NPCs_Icon;

	private List<BoxCollider> NPCs_Box;

	private void Start()
	{
		Timing.RunCoroutine(Init());
	}

	/// <summary>
	/// Polls every 0.2 s until UIManager exists and reports IsInit, because the game data is read
	/// only after that. At the end it hides its own GameObject, so the form starts closed.
	/// </summary>
	private IEnumerator<float> Init()
	{
		IsInit = false;
		while (UIManager.Instance == null)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}
		while (!UIManager.Instance.IsInit)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}
		NPCData = DataManager_Super.Instance.GetGameData<baseNpc>();
		NPCs = new List<GameObject>();
		NPCs_Icon = new List<UISprite>();
		NPCs_Box = new List<BoxCollider>();
		GameObject Obj = null;
		GameObject Obj2 = null;
		int _tempIdx = 0;
		for (int i = 0; i < NPCData.Count; i++)
		{
			baseNpc npc = NPCData[i];
			// Entries of kind 3 and ignored ids still add null slots. This keeps a slot's list
			// index equal to its data index up to the 130000 entry.
			if (npc.kind == 3)
			{
				NPCs.Add(null);
				NPCs_Icon.Add(null);
				NPCs_Box.Add(null);
			}
			else if (IsIgnored(NPCData[i].id))
			{
				NPCs.Add(null);
				NPCs_Icon.Add(null);
				NPCs_Box.Add(null);
			}
			else
			{
				baseNpc npcEntry = NPCData[i];
				if (npcEntry.id.Equals(130000))
				{
					// The one 130000 entry expands into three slots, named i, i+1 and i+2.
					// _tempIdx then stays at 3, so every later entry is named with an offset of 3
					// while sitting two slots further along the lists. IllustrationViewUI maps
					// 20–22 back to index 20 and subtracts 3 above 22, which matches only when
					// this entry is at data index 20.
					while (_tempIdx < 3)
					{
						Obj = UnityEngine.Object.Instantiate(EX_NPC);
						Obj.SetActive(true);
						Obj.transform.parent = Grid.transform;
						Obj.transform.localScale = Vector3.one;
						Obj.transform.name = "NPC" + (i + _tempIdx).ToString("D3");
						NPCs.Add(Obj);
						Obj2 = Obj.transform.Find("Icon").gameObject;
						NPCs_Icon.Add(Obj2.GetComponent<UISprite>());
						NPCs_Box.Add(Obj2.GetComponent<BoxCollider>());
						_tempIdx++;
					}
				}
				else
				{
					// Index 0 reuses the EX_NPC template itself as the first slot instead of
					// cloning it, so entry 0 must not be a skipped one.
					if (i == 0)
					{
						Obj = EX_NPC;
						Obj.transform.name = "NPC" + i.ToString("D3");
					}
					else
					{
						Obj = UnityEngine.Object.Instantiate(EX_NPC);
						Obj.SetActive(true);
						Obj.transform.parent = Grid.transform;
						Obj.transform.localScale = Vector3.one;
						Obj.transform.name = "NPC" + (i + _tempIdx).ToString("D3");
					}
					NPCs.Add(Obj);
					Obj2 = Obj.transform.Find("Icon").gameObject;
					NPCs_Icon.Add(Obj2.GetComponent<UISprite>());
					NPCs_Box.Add(Obj2.GetComponent<BoxCollider>());
				}
			}
		}
		Grid.pivot = UIWidget.Pivot.Top;
		Grid.Reposition();
		IsInit = true;
		base.gameObject.SetActive(false);
		yield break;
	}

	public override void Appear()
	{
		if (!IsShow)
		{
			Timing.RunCoroutine(CheckToAppear());
		}
	}

	/// <summary>
	/// IsShow marks a running transition rather than visibility: it is cleared when the fade ends,
	/// and Appear and DisAppear ignore calls while it is set. The blur switches on once alpha
	/// reaches 0.2.
	/// </summary>
	private IEnumerator<float> CheckToAppear()
	{
		IsShow = true;
		base.gameObject.SetActive(true);
		SetLang();
		base.GetComponent<TweenAlpha>().PlayForward();
		while (base.GetComponent<TweenAlpha>().isActiveAndEnabled)
		{
			yield return Timing.WaitForSeconds(0.05f);
			if (base.GetComponent<TweenAlpha>().value >= 0.2f)
			{
				UIManager.Instance.ScreenBlurEffect.SetActive(true);
			}
		}
		IsShow = false;
	}

	public override void DisAppear()
	{
		if (!IsShow)
		{
			Timing.RunCoroutine(CheckToDisAppear());
		}
	}

	private IEnumerator<float> CheckToDisAppear()
	{
		IsShow = true;
		UIManager.Instance.ScreenBlurEffect.SetActive(false);
		base.GetComponent<TweenAlpha>().PlayReverse();
		while (base.GetComponent<TweenAlpha>().isActiveAndEnabled)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}
		base.gameObject.SetActive(false);
		IsShow = false;
	}

	public override void SetLang()
	{
		SetInfo();
	}

	/// <summary>
	/// Locked slots get the "UI_PTFace_No" sprite and a disabled collider, so they cannot be
	/// clicked. The skip test here must match Init's, because skipped entries hold null slots.
	/// </summary>
	public override void SetInfo()
	{
		bool flag = false;
		int tempIdx = 0;
		for (int i = 0; i < NPCData.Count; i++)
		{
			baseNpc npc = NPCData[i];
			if (npc.kind == 3 || IsIgnored(NPCData[i].id))
			{
				continue;
			}
			baseNpc baseNpc = NPCData[i];
			if (baseNpc.id.Equals(130000))
			{
				FixGemSpecialCase(NPCData[i], i + tempIdx, ref NPCs_Icon, ref NPCs_Box, ref tempIdx);
				continue;
			}
			flag = PlayerSave.Instance.ContainsIllustration(NPCData[i].id);
			if (!flag)
			{
				NPCs_Icon[i + tempIdx].spriteName = "UI_PTFace_No";
				NPCs_Box[i + tempIdx].enabled = false;
			}
			else
			{
				NPCs_Icon[i + tempIdx].spriteName = NPCData[i].icon_sprite;
				NPCs_Box[i + tempIdx].enabled = true;
			}
		}
	}

	/// <summary>
	/// Fills three consecutive slots from save ids _npc.id+1 to +3, then leaves _tempIdx at 2. For
	/// example, an entry at data index 20 fills slots 20–22, and the next entry, at index 21, is
	/// written to slot 23.
	/// </summary>
	private void FixGemSpecialCase(baseNpc _npc, int _idx, ref List<UISprite> _icons, ref List<BoxCollider> _boxes, ref int _tempIdx)
	{
		bool flag = false;
		for (int i = 1; i <= 3; i++)
		{
			flag = PlayerSave.Instance.ContainsIllustration(_npc.id + i);
			if (!flag)
			{
				_icons[_idx + (i - 1)].spriteName = "UI_PTFace_No";
				_boxes[_idx + (i - 1)].enabled = false;
			}
			else
			{
				_icons[_idx + (i - 1)].spriteName = GemIcon(_npc.icon_sprite, i);
				_boxes[_idx + (i - 1)].enabled = true;
			}
			_tempIdx = i - 1;
		}
	}

	/// <summary>
	/// Maps 1, 2 and 3 to "_S", "_M" and "_L", and any other value to no suffix; for example,
	/// "Face" with 2 gives "Face_M".
	/// </summary>
	private string GemIcon(string _oriSpriteName, int _idx)
	{
		string suffix = string.Empty;
		switch (_idx)
		{
		case 1:
			suffix = "_S";
			break;
		case 2:
			suffix = "_M";
			break;
		case 3:
			suffix = "_L";
			break;
		}
		return $"{_oriSpriteName}{suffix}";
	}

	/// <summary>
	/// Expects a name as built in Init: "NPC023" gives 23.
	/// </summary>
	public void NPCBtn(string btnName)
	{
		int num = 0;
		num = int.Parse(btnName.Substring(3, 3));
		UIManager.Instance.AppearForm(FormType.IllustrationViewUI, AppearType.CloseNowUI, num);
	}

	public bool IsIgnored(int _npcId)
	{
		switch (_npcId)
		{
		case 120001:
		case 120002:
		case 110009:
		case 132200:
		case 139901:
		case 139902:
		case 139903:
		case 139904:
		case 139905:
		case 139906:
		case 139907:
		case 139908:
		case 139909:
		case 139910:
		case 139911:
		case 139912:
		case 139913:
		case 139914:
		case 139915:
		case 139916:
		case 139917:
		case 139918:
		case 139919:
			return true;
		default:
			return false;
		}
	}
}
