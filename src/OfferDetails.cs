/*
 * Fills and runs the popup for a time-limited mercenary offer. Setting KeyWord looks up the offer
 * for that mercenary type, fills in the title, experience, credits, ammo, banner, weapon cards and
 * price, and animates every item in. Buying goes through the shop handler, with completion and
 * cancel callbacks subscribed for the purchase. A coroutine refreshes the expiry countdown each
 * second. The window closes by destroying itself, and OnDestroy removes the subscriptions it
 * added.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using AlvoRo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OfferDetails : CommonMenu
{
	[SerializeField]
	private SpriteHolder shopHolder;

	[SerializeField]
	private SpriteHolder ammoHolder;

	[SerializeField]
	private SpriteHolder mercHolder;

	[SerializeField]
	private SpriteHolder offersHolder;

	public IconText ammoIcon;

	public IconText mercIcon;

	public IconText creditsIcon;

	[SerializeField]
	private RectTransform bottomOffers;

	[SerializeField]
	private RectTransform fg;

	[SerializeField]
	private Text title;

	[SerializeField]
	private Text time;

	[SerializeField]
	private Button buyButton;

	[SerializeField]
	private Image banner;

	private List<Transform> items;

	private Offers.OfferInfo info;

	private Mercenarie.MercType mercType;

	private string mercName;

	private UnityEngine.Object arsenalCardPrefab;

	private bool ended;

	private void Start()
	{
		backgroundFade.GetComponent<Button>().onClick.AddListener(close);
		if (buyButton.onClick == null)
		{
			buyButton.onClick.AddListener(buyClicked);
		}
		AndroidInputManager.addEvent(close);
		RectTransform component = GetWindow.GetComponent<RectTransform>();
		// From() makes the window grow from a height of 80 to its laid-out height over 0.2 s.
		component.DOSizeDelta(new Vector2(component.sizeDelta.x, 80f), 0.2f, snapping: true).SetEase(Ease.InOutCirc).From();
	}

	private void Update()
	{
	}

	public string KeyWord
	{
		set
		{
			mercName = value;
			// Enum.Parse throws for a value that is not a member name of the mercenary type enum.
			mercType = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), value);
			info = Singleton<Offers>.Instance.GetOfferInfoByMercType(mercType);
			title.text = Singleton<LocalizationManager>.Instance.Get("shop.offer_" + value.ToLower());
			// An exp of 25000 shows as 25K with a small EXP suffix; credits are shown the same
			// way.
			mercIcon.Set(info.exp / 1000 + "K<size=6>EXP</size>");
			Sprite bannerSprite = offersHolder.GetSprite("banner_" + info.mercType.ToString().ToLower() + "_start");
			banner.sprite = bannerSprite;
			banner.SetNativeSize();
			Sprite creditsSprite = shopHolder.GetSprite("credits2");
			creditsIcon.Set(creditsSprite, (info.credits / 1000).ToString() + "K");
			IngameItem.ItType itemTypeByAmmoType = IngameItem.GetItemTypeByAmmoType(info.ammoType);
			Sprite ammoSprite = ammoHolder.GetSprite("item_" + itemTypeByAmmoType.ToString().ToLower());
			ammoIcon.Set(ammoSprite, info.ammoCount.ToString());
			if (items == null)
			{
				items = new List<Transform>();
			}
			// The three icons are added only while the list is empty; weapon cards follow them.
			if (items.Count == 0)
			{
				items.Add(mercIcon.transform);
				items.Add(ammoIcon.transform);
				items.Add(creditsIcon.transform);
			}
			foreach (Pair<Weapon.WpType, int> weaponsCount in info.weaponsCounts)
			{
				ArsenalCard arsenalCard = createArcenalCard(weaponsCount.X, weaponsCount.Y);
				arsenalCard.SetAmmo(info.ammoCount.ToString());
				items.Add(arsenalCard.transform);
			}
			for (int i = 0; i < items.Count; i++)
			{
				// Each item scales up from zero after a delay of 0.1 s plus 0.1 s per index, so
				// the fourth item starts at 0.4 s.
				items[i].DOScale(Vector3.zero, 0.25f).From().SetEase(Ease.OutBack)
					.SetDelay(0.1f + i * 0.1f);
			}
			buyButton.GetComponentInChildren<Text>().text = Singleton<ShopHandler>.Instance.GetProductCost(info.inapp);
		}
	}

	private ArsenalCard createArcenalCard(Weapon.WpType type, int count)
	{
		if (arsenalCardPrefab == null)
		{
			arsenalCardPrefab = Resources.Load("Prefabs/ArsenalCard");
		}
		GameObject gameObject = GameObject.Instantiate(arsenalCardPrefab as GameObject);
		gameObject.transform.SetParent(bottomOffers);
		// Cards are shown at half size, and a count badge appears only when there is more than one
		// weapon of a type.
		gameObject.transform.localScale = Vector3.one / 2f;
		gameObject.transform.localPosition = Vector3.zero;
		ArsenalCard card = gameObject.GetComponent<ArsenalCard>();
		Weapon weapon = Singleton<WeaponsNew>.Instance.Get(type);
		card.Init(weapon, false);
		card.touchable = false;
		if (count > 1)
		{
			RoundWithCount.CreateRound(gameObject.transform, new Vector2(15f, -10f), 1f).SetText(count.ToString());
			card.extra = true;
		}
		card.compact = true;
		return card;
	}

	public void buyClicked()
	{
		if (info.inapp != null)
		{
			// While the purchase is pending, the back handler is blocked and the foreground
			// overlay is shown; anyAction undoes both on completion or cancel.
			AndroidInputManager.blockedManager = true;
			fg.gameObject.SetActive(value: true);
			// Removing the handlers before adding them keeps repeated clicks from subscribing them
			// more than once.
			Singleton<ShopHandler>.Instance.extraCallbackOnConsume -= consumed;
			Singleton<ShopHandler>.Instance.extraCallbackOnCancel -= anyAction;
			Singleton<ShopHandler>.Instance.extraCallbackOnConsume += consumed;
			Singleton<ShopHandler>.Instance.extraCallbackOnCancel += anyAction;
			Singleton<ShopHandler>.Instance.PurchaseInappByOfferInfo(info);
		}
	}

	private void anyAction()
	{
		AndroidInputManager.blockedManager = false;
		fg.gameObject.SetActive(value: false);
		DOTween.Kill(base.gameObject);
	}

	private void consumed()
	{
		anyAction();
		// If the offer still has time left, the window stays open and plays its sequence;
		// otherwise the listeners are dropped and the popup closes.
		if (Singleton<Timers>.Instance.timeLeftFresh(info.mercType).TotalSeconds > 0.0)
		{
			StartSequenceOn(getWindow);
			return;
		}
		buyButton.onClick.RemoveAllListeners();
		backgroundFade.GetComponent<Button>().onClick.RemoveAllListeners();
		Singleton<ShopHandler>.Instance.extraCallbackOnConsume -= consumed;
		close();
	}

	private void purchaseFinished()
	{
	}

	private void close()
	{
		GameObject.Destroy(base.gameObject);
	}

	private void OnEnable()
	{
		DOVirtual.DelayedCall(0.1f, delegate
		{
			UpdateStatus();
		});
	}

	private void UpdateStatus()
	{
		// Stopping by name first means a repeated enable restarts the countdown instead of running
		// two.
		StopCoroutine("updateTimerCoroutine");
		StartCoroutine("updateTimerCoroutine");
	}

	private IEnumerator updateTimerCoroutine()
	{
		TimeSpan timeSpan = Singleton<Timers>.Instance.timeLeftFresh(mercType);
		// Hours use the floor of the total, so 26 h 5 min 3 s shows as 26:05:03.
		time.text = Singleton<LocalizationManager>.Instance.Get("shop.offer_expires_in") + " " + $"{Math.Floor(timeSpan.TotalHours):00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
		if (timeSpan.TotalSeconds <= 0.0)
		{
			OfferEnded();
			yield break;
		}
		yield return new WaitForSeconds(1f);
		// Waiting on the nested run keeps a single countdown chain, which ends once the time
		// reaches zero and the offer is marked ended.
		yield return StartCoroutine("updateTimerCoroutine");
	}

	private void UpdateTimer()
	{
	}

	private void OfferEnded()
	{
		UnityEngine.Debug.Log("offer ended");
		ended = true;
	}

	protected override void OnDestroy()
	{
		buyButton.onClick.RemoveListener(buyClicked);
		AndroidInputManager.removeEvent(close);
		Singleton<ShopHandler>.Instance.extraCallbackOnConsume -= consumed;
		Singleton<ShopHandler>.Instance.extraCallbackOnCancel -= anyAction;
		base.OnDestroy();
	}
}
