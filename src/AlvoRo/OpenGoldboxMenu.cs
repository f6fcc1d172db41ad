/*
 * Runs a menu where the player drags a gold box up to open it and then reveals a set of random
 * reward cards. Start wires the drag events, the buttons and the inventory's box-count event.
 * OnDragGoldboxEnded either snaps the box back or starts ProcessOpenGoldbox. That coroutine spends
 * one box, fills the reversed cards from GetRandomCard, waits in checkAllOpened until every card
 * is dismissed, then restores the idle view and saves. The shared canMoveGoldbox flag blocks
 * dragging and the Android back key while a sequence runs, and the static GetRandomCard also
 * grants each reward as it builds the card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class OpenGoldboxMenu : CommonMenu
	{
		/// <summary>
		/// Cleared while the box snaps back or is being opened, and set again when that ends; it
		/// gates drag movement and the Android back key.
		/// </summary>
		private bool canMoveGoldbox = true;

		[SerializeField]
		private Button backButton;
		[SerializeField]
		private Button altBackButton;

		[SerializeField]
		private Button getGoldboxesButton;

		[SerializeField]
		private DragGoldbox dragGoldbox;

		[SerializeField]
		private Image activeGoldbox;
		[SerializeField]
		private Image shine;
		[SerializeField]
		private Image whitefade;
		[SerializeField]
		private Image activeGoldboxFade;

		[SerializeField]
		private RectTransform goldBoxStoragle;

		[SerializeField]
		private Text openGoldboxTip;
		[SerializeField]
		private Text getGoldboxCaption;
		[SerializeField]
		private Text goldboxesCount;

		[SerializeField]
		private List<ReversedCard> reversedCards;

		[SerializeField]
		private List<Image> arrows;

		[SerializeField]
		private ObjectPool cardObjectPool;

		/// <summary>
		/// Set in Start and used both to snap the box back and to hold its depth during drags.
		/// </summary>
		private Vector3 defaultGoldboxPosition;

		private void Start()
		{
			SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0, false);
			SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0, 0.05f, true);

			// x and y come from the anchored position but z comes from the world position, so the
			// one value serves DOAnchorPos snapping and the fixed z in OnDragGoldbox.
			defaultGoldboxPosition = activeGoldbox.rectTransform.anchoredPosition;
			defaultGoldboxPosition.z = activeGoldbox.transform.position.z;

			// Localize texts
			openGoldboxTip.text = String.Format(Singleton<LocalizationManager>.Instance.Get(openGoldboxTip.text), Environment.NewLine);
			// The text field starts out holding a localization key; a {0} in the localized string
			// becomes a line break.
			getGoldboxCaption.text = String.Format(Singleton<LocalizationManager>.Instance.Get(getGoldboxCaption.text), Environment.NewLine);

			dragGoldbox.OnDrag += OnDragGoldbox;
			dragGoldbox.OnDragEnded += OnDragGoldboxEnded;

			getGoldboxesButton.onClick.AddListener(OnGetGoldboxesButtonClicked);
			backButton.onClick.AddListener(OnBackButtonClicked);
			altBackButton.onClick.AddListener(OnBackButtonClicked);

			// Sets the counter from the current count before subscribing, so the label is right on
			// first show.
			OnGoldBoxesChanged(Singleton<GlobalInventory>.Instance.GoldBoxes);

			refreshGoldboxes(0.0f);
			Singleton<GlobalInventory>.Instance.OnGoldBoxesChanged += OnGoldBoxesChanged;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Singleton<GlobalInventory>.Instance.OnGoldBoxesChanged -= OnGoldBoxesChanged;
		}

		/// <summary>
		/// With no boxes left, hides the box and arrows via LockOpenGoldBox after delay seconds; a
		/// delay of 0 still goes through a DOTween delayed call.
		/// </summary>
		private void refreshGoldboxes(float delay = 0f)
		{
			if (Singleton<GlobalInventory>.Instance.GoldBoxes <= 0)
			{
				DOVirtual.DelayedCall(delay, LockOpenGoldBox).SetTarget(gameObject);
			}
		}

		private void OnGoldBoxesChanged(int actualCount)
		{
			if (actualCount <= 0)
			{
				goldboxesCount.text = "0";
			}
			else
			{
				goldboxesCount.text = actualCount.ToString();
			}

			// The stacked-box graphic shows only for counts of 2 or more; with exactly 1 box only
			// the draggable box is visible.
			goldBoxStoragle.gameObject.SetActive(actualCount > 1);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			dragGoldbox.IsEnabled = true;
			AndroidInputManager.addEvent(androidBack);
			// Restarts the arrow highlight each time the menu is enabled; the coroutine never ends
			// on its own.
			StartCoroutine(ProcessShowArrows());
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			dragGoldbox.IsEnabled = false;
			AndroidInputManager.removeEvent(androidBack);
		}

		/// <summary>
		/// Closes this menu before opening the shop; the money bars return only when the shop's
		/// OnClose runs.
		/// </summary>
		private void OnGetGoldboxesButtonClicked()
		{   
			menuManager.CloseMenu<OpenGoldboxMenu>();

			ShopMenu.CreateFrom("GoldBoxMenu").OnClose = () => {
				SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0, true);
			};
		}

		/// <summary>
		/// Tweens the box toward the pointer over 0.15 s while keeping the stored z, so drags never
		/// change its depth.
		/// </summary>
		private void OnDragGoldbox(Vector3 curPositon, Vector3 delta)
		{
			if (!canMoveGoldbox) {
				return;
			}
			activeGoldbox.transform.DOMove(new Vector3(curPositon.x,curPositon.y,defaultGoldboxPosition.z), 0.15f)
				.SetTarget(gameObject);
		}

		/// <summary>
		/// Decides on release. A local y below -10 snaps the box back in 0.25 s and re-enables
		/// moving, so a release at y = -30 snaps back. Any other y counts as an open gesture, so a
		/// release at y = 40 opens the box. With no boxes left the release is ignored.
		/// </summary>
		private void OnDragGoldboxEnded()
		{
			if (Singleton<GlobalInventory>.Instance.GoldBoxes <= 0)
			{
				return;
			}
			canMoveGoldbox = false;
			// Only z is reset to the stored depth; x and y stay where the drag left them.
			activeGoldbox.transform.position += new Vector3(0, 0, defaultGoldboxPosition.z - activeGoldbox.transform.position.z);

			if (activeGoldbox.transform.localPosition.y < -10)
			{
				activeGoldbox.rectTransform.DOAnchorPos(defaultGoldboxPosition, 0.25f, true)
					.OnComplete(() => {
						canMoveGoldbox = true;
					}).SetTarget(gameObject);
			}
			else
			{
				// Dragging is switched off before the box flies to (0, 21), so no further drag
				// events can move it during the opening.
				dragGoldbox.IsEnabled = false;
				dragGoldbox.gameObject.SetActive(false);
				shine.gameObject.SetActive(true);
				activeGoldbox.rectTransform.DOAnchorPos(new Vector3(0, 21), 0.25f, true)
					.OnComplete(() => {
						StartCoroutine(ProcessOpenGoldbox());
					}).SetTarget(gameObject);
			}
		}

		/// <summary>
		/// Moves a full-alpha highlight from the last arrow to the first every 0.3 s, with the
		/// other arrows at half alpha. With 3 arrows the index goes 2, 1, 0, 2, and so on. With no
		/// arrows the loop only waits.
		/// </summary>
		private IEnumerator ProcessShowArrows()
		{
			foreach (Image arrow in arrows)
			{
				arrow.color = new Color(1f, 1f, 1f, 0.5f);
			}
			var activeArrow = arrows.Count - 1;
			while (true)
			{
				if (activeArrow < 0)
				{
					activeArrow = arrows.Count - 1;
				}
				for (var i = 0; i < arrows.Count; i++)
				{
					arrows[i].color = new Color(1f, 1f, 1f, i == activeArrow ? 1f : 0.5f);
				}
				yield return new WaitForSeconds(0.3f);
				activeArrow--;
			}
		}

		/// <summary>
		/// Returns at once with no boxes. Otherwise the steps run in a fixed order: intro for 0.3
		/// s, spend a box, flash, draw cards, wait for every reveal, flash again, and restore the
		/// idle state.
		/// </summary>
		private IEnumerator ProcessOpenGoldbox()
		{
			if (Singleton<GlobalInventory>.Instance.GoldBoxes <= 0)
			{
				yield break;
			}

			// init

			var tempCards = new List<Card>();

			//flag
			canMoveGoldbox = false; 
			dragGoldbox.IsEnabled = false;

			//prepare to animation
			SingletonMonoBehaviour<SoundManager>.Instance.GoldboxOpen();
			shine.gameObject.SetActive(true);
			activeGoldbox.transform.localPosition = new Vector3(0f, 21f, 0f);
			activeGoldboxFade.DOFade(1f, 0.25f).SetTarget(gameObject);
			shine.color = new Color(1f, 1f, 1f, 0f);
			shine.DOFade(1f, 0.9f);
			shine.transform.localRotation = Quaternion.identity;
			// Spins the shine forever in 180-degree steps; the handle is kept so the loop can be
			// killed when the opening ends.
			Tweener rotateTweener = shine.transform.DOLocalRotate(new Vector3(0f, 0f, 180f), 3.8f, RotateMode.Fast)
				.SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental).SetTarget(gameObject);
			SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0, false);
			SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0, 0.05f, true);
			yield return new WaitForSeconds(0.3f);

			//start animation
			LockOpenGoldBox();
			// The box is spent only after the 0.3 s intro.
			Singleton<GlobalInventory>.Instance.GoldBoxes--;
			Singleton<StatManager>.Instance.TotalCasesOpened++;
			whitefade.gameObject.SetActive(true);
			whitefade.DOFade(1, 0.25f).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
			{
				whitefade.gameObject.SetActive(false);
			}).SetTarget(gameObject);
			yield return new WaitForSeconds(0.25f);

			//prepare for reveal
			openGoldboxTip.gameObject.SetActive(false);
			activeGoldbox.gameObject.SetActive(false);
			activeGoldboxFade.DOFade(0, 0.25f).SetTarget(gameObject);
			backButton.gameObject.SetActive(false);
			foreach (Image arrow in arrows)
			{
				arrow.gameObject.SetActive(false);
			}

			// retrieve cards
			for (var i = reversedCards.Count - 1; i >= 0; i--)
			{
				// Each draw also grants its reward inside GetRandomCard; the card starts with zero
				// x scale.
				var randomCard = GetRandomCard(Card.Rarity.Common, cardObjectPool);
				Debug.Log("<color=blue> взята случайная карта </color>" + randomCard.CardType);
				randomCard.transform.localScale = new Vector3(0, 1, 1);
				tempCards.Add(randomCard);
			}

			// show cards and fill inventory
			PlayerProfile.PremuimGoldBoxes = Math.Max(0, PlayerProfile.PremuimGoldBoxes - 1);

			// After sorting, reversedCards[i] receives the i-th card in sorted order, because both
			// lists have the same count.
			tempCards.Sort((Card c1, Card c2)=> Card.comparison(c1, c2) );

			for (var i = tempCards.Count - 1; i >= 0; i--)
			{
				var tempCard = tempCards[i];
				reversedCards[i].goToUnscale = tempCard;
				reversedCards[i].cardRarity = tempCard.CardRarity;
				reversedCards[i].gameObject.SetActive(true);
			}

			// Blocks until every reversed card and the card assigned to it are inactive.
			yield return StartCoroutine(checkAllOpened());
			Debug.Log("EXIT CARDS");

			FlyingObjsManager.Instance.delAllFlying();

			whitefade.gameObject.SetActive(true);
			whitefade.DOFade(1, 0.25f).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
			{
				whitefade.gameObject.SetActive(false);
			}).SetTarget(gameObject);
			shine.DOFade(0, 0.25f).SetTarget(gameObject);
			yield return new WaitForSeconds(0.25f);

			// flag
			getGoldboxesButton.gameObject.SetActive(true);
			UnlockOpenGoldBox();

			// reset animation
			activeGoldbox.gameObject.SetActive(true);
			openGoldboxTip.gameObject.SetActive(true);

			backButton.gameObject.SetActive(true);
			foreach (Image arrow in arrows)
			{
				arrow.gameObject.SetActive(true);
			}

			// Cards return to the pool only after the reveal, since the reversed cards refer to
			// them until then.
			foreach (Card card in tempCards)
			{
				cardObjectPool.ReturnObject(card.gameObject);
			}

			rotateTweener.Kill();
			shine.gameObject.SetActive(false);
			activeGoldbox.rectTransform.anchoredPosition = defaultGoldboxPosition;
			canMoveGoldbox = true;

			// If this was the last box, refreshGoldboxes hides the box again right after
			// UnlockOpenGoldBox showed it.
			OnGoldBoxesChanged(Singleton<GlobalInventory>.Instance.GoldBoxes);
			refreshGoldboxes();
			dragGoldbox.gameObject.SetActive(true);

			//возвращаем наверх панельки
			SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0, false);
			SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0, 0.05f, true);

			// Async data saving
			Singleton<CloudSaver>.Instance.Save();
		}

		/// <summary>
		/// Polls every 0.2 s by starting itself again. Each reversed card must already have
		/// goToUnscale set, and a card counts as done when both it and its goToUnscale card are
		/// inactive.
		/// </summary>
		private IEnumerator checkAllOpened()
		{
			yield return new WaitForSeconds(0.2f);
			bool isOpen = true;
			foreach (var card in reversedCards)
			{
				isOpen = isOpen && (!card.goToUnscale.gameObject.activeSelf && !card.gameObject.activeSelf);
			}
			if (isOpen) {
				yield break;
			}
			yield return StartCoroutine(checkAllOpened());
		}

		/// <summary>
		/// Puts the menu in its no-box state with no drag, no box and no arrows; UnlockOpenGoldBox
		/// undoes each of these steps.
		/// </summary>
		private void LockOpenGoldBox()
		{
			canMoveGoldbox = false;
			dragGoldbox.IsEnabled = false;
			activeGoldbox.gameObject.SetActive(false);
			foreach (Image arrow in arrows)
			{
				arrow.gameObject.SetActive(false);
			}
		}

		private void UnlockOpenGoldBox()
		{
			canMoveGoldbox = true;
			dragGoldbox.IsEnabled = true;
			activeGoldbox.gameObject.SetActive(true);
			foreach (Image arrow in arrows)
			{
				arrow.gameObject.SetActive(true);
			}
		}
		/// <summary>
		/// The Android back key is ignored during a sequence; the button click handler doesn't
		/// check the flag.
		/// </summary>
		private void androidBack(){
			if(!canMoveGoldbox){
				return;
			}
			OnBackButtonClicked();
		}

		private void OnBackButtonClicked()
		{
			Debug.Log("back " + canMoveGoldbox);
			// The back handler is unregistered here as well as in OnDisable.
			AndroidInputManager.removeEvent(androidBack);
			menuManager.CloseMenu<OpenGoldboxMenu>();
			SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0, true);
			SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0, 0.05f, true);
		}

		/// <summary>
		/// Builds a card for a given CardInfo on an existing card with no pool; the rarity argument
		/// has no effect because cardInfo is supplied.
		/// </summary>
		public static Card GetCardByCardInfo(Card card, CardInfo cardInfo) {
			return GetRandomCard(Card.Rarity.Common, null, card, cardInfo);
		}

		/// <summary>
		/// When no CardInfo is given, one is drawn using whether Rare was requested and whether
		/// premium boxes remain. A pooled card is used only when no card is passed. The card is
		/// then initialized, and the reward is applied according to CardInfo.Type. Enum.Parse and
		/// First throw when the Id matches no entry.
		/// </summary>
		public static Card GetRandomCard(Card.Rarity requriedRarity, ObjectPool cardObjectPool, Card card = null, CardInfo cardInfo = null)
		{
			bool isPremiumGoldBox = PlayerProfile.PremuimGoldBoxes > 0;
			if (isPremiumGoldBox) {
				Debug.Log("<color=gold>premiumCase</color> " + PlayerProfile.PremuimGoldBoxes);
			}
			if (cardInfo == null)
			{
				cardInfo = Singleton<Cards>.Instance.GetRandomCard(requriedRarity == Card.Rarity.Rare, isPremiumGoldBox);
			}
				

			if (cardObjectPool != null && card == null)
			{
				card = cardObjectPool.Get().GetComponent<Card>();
			}
			
			// card is non-null here only if it was passed in or a pool was given.
			card.reset();
			
			if (cardInfo.Type == "mercenarie")
			{
				var mercType = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), cardInfo.Id);
				var merc = Singleton<Mercenaries>.Instance.GetAll().First(m => m.Type == mercType);
				// A locked mercenary is unlocked; one that is already unlocked gets 10000
				// experience instead, and InitMercenarie receives a different flag in each case.
				if (Singleton<Mercenaries>.Instance.IsMercenarieLocked(merc.Type))
				{
					Singleton<Mercenaries>.Instance.Unlock(merc.Type, true);
					card.InitMercenarie(merc, false);
				}
				else
				{
					Singleton<Mercenaries>.Instance.IncreaseExpCurrentForMercType(merc.Type, 10000);
					card.InitMercenarie(merc, true);
				}
			}

			if (cardInfo.Type == "location")
			{
				var locId = Convert.ToInt32(cardInfo.Id);
				var loc = Singleton<Locations>.Instance.GetAll().First(l => l.Id == locId);
				card.Init(loc);
				Singleton<Locations>.Instance.Unlock(loc.Id); 
			}

			if (cardInfo.Type == "monster")
			{
				var monsterType = (Monster.MnType)Enum.Parse(typeof(Monster.MnType), cardInfo.Id);
				var monster = Singleton<Monsters>.Instance.GetAll().First(m => m.Type == monsterType);
				card.Init(monster);
				Singleton<Monsters>.Instance.Unlock(monster.Type);
			}

			if (cardInfo.Type == "item")
			{
				var itemType = (IngameItem.ItType)Enum.Parse(typeof(IngameItem.ItType), cardInfo.Id);
				var item = Singleton<Items>.Instance.GetAll().First(i => i.Type == itemType);
				if (IngameItem.GetItemKind(item.Type) == IngameItem.ItKind.Ammo)
				{
					card.InitItem(item, true);
				}
				else
				{
					card.InitItem(item, false);
				}
				// Items and weapons return here; other types fall through to the remaining checks
				// without matching.
				return card;
			}

			if (cardInfo.Type == "weapon")
			{
				var weaponType = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), cardInfo.Id);
				var weapon = Singleton<WeaponsNew>.Instance.getWeaponCheckingLevel(weaponType);
				Singleton<GlobalInventory>.Instance.AddWeapon(weapon.Type, true);
				if (!weapon.EndlessAmmo)
				{
					card.InitWeapon(weapon);
				}
				else
				{
					card.InitWeapon(weapon, null, false);
				}

				return card;
			}

			if (cardInfo.Type == "credits")
			{
				// For ids starting with Dna, only the last character is parsed, so Dna5 gives 5
				// and a non-digit last character gives 0.
				if (cardInfo.Id.StartsWith("Dna"))
				{
					int dnaCountPayment;
					Int32.TryParse(cardInfo.Id.LastOrDefault().ToString(), out dnaCountPayment);
					card.InitDna(dnaCountPayment);
				}
				else
				{
					// Other credit ids are plain numbers, so an id of 500 gives 500 credits.
					var credCount = Convert.ToInt32(cardInfo.Id);
					card.InitCredits(credCount);
				}
			}

			return card;
		}
	}
}
