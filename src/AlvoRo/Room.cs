using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	/// <summary>
	/// One tile of the raid map: its shape (icon), what it holds (contentIcon), the monster count
	/// label of an ambush, and a highlight (blick). MapViewer moves the icon, content, labels and
	/// highlight onto shared layers, so each is shown and hidden here on its own. Only the icon
	/// takes taps; the parts drawn over it let them through.
	/// </summary>
	public class Room : MonoBehaviour
	{
		public Image icon;
		public Image contentIcon;
		public RectTransform labelsParent;
		public Image blick;

		[SerializeField] private SpriteHolder roomSpHolder;
		[SerializeField] private SpriteHolder contentSpHolder;
		[SerializeField] private FxRoomLight roomLight;
		[SerializeField] private RoomLabel monstersLabel;
		[SerializeField] private Text monstersCount;

		public int RoomId { get; set; }

		public ExplorableType Type { get; set; }

		public bool IsWideCorridor
		{
			get
			{
				return Type == ExplorableType.WideLittleCorridorHoriz || Type == ExplorableType.WideLittleCorridorVert ||
					Type == ExplorableType.WideSmallCorridorHoriz || Type == ExplorableType.WideSmallCorridorVert ||
					Type == ExplorableType.WideLargeCorridorHoriz || Type == ExplorableType.WideLargeCorridorVert;
			}
		}

		public bool IsJunction
		{
			get { return Type == ExplorableType.JunctionHoriz || Type == ExplorableType.JunctionVert; }
		}

		private Content.CnType content = Content.CnType.Empty;
		private bool hasLabel;
		private bool hidden;

		private void Awake()
		{
			contentIcon.raycastTarget = false;
			blick.raycastTarget = false;
			foreach (Image image in labelsParent.GetComponentsInChildren<Image>())
			{
				image.raycastTarget = false;
			}
			foreach (Text text in labelsParent.GetComponentsInChildren<Text>())
			{
				text.raycastTarget = false;
			}
		}

		/// <summary>
		/// The tile's shape sprite is named after its type, e.g. "semihall"; the light takes the
		/// location's colour and keeps its own alpha, which it pulses.
		/// </summary>
		public void InitVisual(ExplorableType type, Color light)
		{
			Type = type;
			icon.sprite = roomSpHolder.GetSprite(type.ToString().ToLower());
			icon.SetNativeSize();

			if (roomLight != null && roomLight.roomLight != null)
			{
				roomLight.roomLight.color = new Color(light.r, light.g, light.b, roomLight.roomLight.color.a);
			}

			blick.color = new Color(blick.color.r, blick.color.g, blick.color.b, 0f);
			InitEmpty();
		}

		public void HideRoom()
		{
			hidden = true;
			gameObject.SetActive(false);
			icon.gameObject.SetActive(false);
			blick.gameObject.SetActive(false);
			RefreshParts();
		}

		public void ShowRoom()
		{
			hidden = false;
			gameObject.SetActive(true);
			icon.gameObject.SetActive(true);
			blick.gameObject.SetActive(true);
			RefreshParts();
		}

		/// <summary>
		/// The tile has just been opened: a flash and a small grow.
		/// </summary>
		public void ExploreFeedback()
		{
			Flash(Color.white, 0.4f);
			DOTween.Kill(icon.transform);
			icon.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			icon.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetTarget(icon.transform);
		}

		public void PressFeedback()
		{
			DOTween.Kill(icon.transform);
			icon.transform.localScale = Vector3.one;
			icon.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0f), 0.2f).SetTarget(icon.transform);
			if (content != Content.CnType.Empty)
			{
				DOTween.Kill(contentIcon.transform);
				contentIcon.transform.localScale = Vector3.one;
				contentIcon.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0f), 0.25f).SetTarget(contentIcon.transform);
			}
		}

		/// <summary>
		/// The sound of touching what the room holds.
		/// </summary>
		public void SoundPressFeedback()
		{
			switch (content)
			{
				case Content.CnType.Box: SingletonMonoBehaviour<SoundManager>.Instance.BoxAttack(); break;
				case Content.CnType.Corpse:
				case Content.CnType.Item: SingletonMonoBehaviour<SoundManager>.Instance.SearchItem(); break;
				case Content.CnType.Ambush:
				case Content.CnType.Finish: SingletonMonoBehaviour<SoundManager>.Instance.CardTouched(); break;
				default: SingletonMonoBehaviour<SoundManager>.Instance.ButtonClick(); break;
			}
		}

		/// <summary>
		/// The boss wakes up: a red flash and a big pulse of the boss icon.
		/// </summary>
		public void Splash()
		{
			Flash(Color.red, 0.8f);
			DOTween.Kill(contentIcon.transform);
			contentIcon.transform.localScale = Vector3.one;
			contentIcon.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0f), 0.8f, 6).SetTarget(contentIcon.transform);
		}

		public void InitStartRoom()
		{
			SetContent(Content.CnType.Start, "start");
		}

		public void InitEmpty()
		{
			content = Content.CnType.Empty;
			hasLabel = false;
			RefreshParts();
		}

		/// <summary>
		/// boxId is "box2" for a whole box, then "box1" and "box0" as it is hit.
		/// </summary>
		public void InitBox(string boxId)
		{
			SetContent(Content.CnType.Box, boxId);
		}

		/// <summary>
		/// The exit, or the first boss waiting in it.
		/// </summary>
		public void InitFinish(List<Monster> bosses)
		{
			if (bosses != null && bosses.Count > 0)
			{
				SetContent(Content.CnType.Finish, "unit_" + bosses[0].Type.ToString().ToLower());
			}
			else
			{
				SetContent(Content.CnType.Finish, "finish");
			}
		}

		/// <summary>
		/// label is the lower-case type of one of the room's monsters.
		/// </summary>
		public void InitAmbush(string label)
		{
			SetContent(Content.CnType.Ambush, "unit_" + label);
		}

		public void InitItem(string itTypeName)
		{
			SetContent(Content.CnType.Item, "item_" + itTypeName.ToLower());
		}

		/// <summary>
		/// corpse is "corpse1" to "corpse8".
		/// </summary>
		public void InitCorpse(string corpse)
		{
			SetContent(Content.CnType.Corpse, corpse);
		}

		public void InitTerminal(Content.CnType terminalType)
		{
			SetContent(terminalType, terminalType.ToString().ToLower());
		}

		/// <summary>
		/// The monster count of an ambush, on a label of its own colour when a quest monster is
		/// among them.
		/// </summary>
		public void SetAmbushMonstersCount(int count, bool hasQuestMonsters)
		{
			monstersCount.text = count.ToString();
			monstersLabel.SetBg(hasQuestMonsters ? "label_quest" : "label_monsters");
			hasLabel = content == Content.CnType.Ambush && count > 0;
			RefreshParts();
		}

		private void SetContent(Content.CnType type, string spriteName)
		{
			content = type;
			hasLabel = false;
			contentIcon.sprite = contentSpHolder.GetSprite(spriteName);
			contentIcon.SetNativeSize();
			RefreshParts();
		}

		/// <summary>
		/// Content and label show only on an opened tile that has them.
		/// </summary>
		private void RefreshParts()
		{
			contentIcon.gameObject.SetActive(!hidden && content != Content.CnType.Empty);
			labelsParent.gameObject.SetActive(!hidden && hasLabel);
		}

		private void Flash(Color color, float duration)
		{
			DOTween.Kill(blick);
			blick.color = new Color(color.r, color.g, color.b, 1f);
			blick.DOFade(0f, duration).SetTarget(blick);
		}
	}
}
