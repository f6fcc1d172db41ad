/*
 * Shows a timed offer banner for the mercenary type named by keyWord, with a countdown and its
 * in-app price. Start parses keyWord into MercType, picks the sprite and the localized title,
 * plays the entry tweens and starts the countdown. The countdown rewrites the timer each second
 * until Timers reports no time left. OfferEnded then shrinks the banner, calls refresh and
 * destroys it. Taps open an OfferDetails panel for the same keyWord.
 */
using System;
using System.Collections;
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopOffer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
	[SerializeField] private SpriteHolder sprites;
	Mercenarie.MercType mercType;

	public string keyWord = "Trooper";

	public Text title;
	public Text timeText;
	public Text price;

	public Image mainImage;
	[SerializeField] private RectTransform priceBarRect;

	public System.Action refresh;
	private bool ended = false;
	private static UnityEngine.Object prefab = null;

	void Start() {
		// Enum.Parse throws if keyWord is not a MercType member name.
		mercType = (Mercenarie.MercType) Enum.Parse(typeof (Mercenarie.MercType), keyWord);

		mainImage.sprite = sprites.GetSprite("banner_" + keyWord.ToLower() + "_start");

		title.text = Singleton<LocalizationManager>.Instance.Get("shop.offer_" + keyWord.ToLower());

		// Effects
		transform.DOScale(Vector3.zero, 0.25f).From().SetTarget(gameObject);
		// A Y scale of 0 hides both elements until the tweens with 1 and 1.2 second delays grow
		// them back.
		timeText.transform.localScale = priceBarRect.localScale = new Vector3(1, 0, 1);
		timeText.transform.DOScale(Vector3.one, 0.25f).SetDelay(1);
		priceBarRect.DOScale(Vector3.one, 0.25f).SetDelay(1.2f);

		Offers.OfferInfo inappInfo = Singleton<Offers>.Instance.GetOfferInfoByMercType(mercType);
		price.text = Singleton<ShopHandler>.Instance.GetProductCost(inappInfo.inapp);

		UpdateStatus();
	}

	void Update() {
	}

	void OnEnable() {
		// Disabling a GameObject stops its coroutines, so the countdown is restarted whenever the
		// banner becomes active again.
		DOVirtual.DelayedCall(0.1f, UpdateStatus);
	}

	void UpdateStatus() {
		// Stopping by name first keeps only one countdown loop alive.
		StopCoroutine("updateTimerCoroutine");
		StartCoroutine("updateTimerCoroutine");
	}

	IEnumerator updateTimerCoroutine() {
		TimeSpan timeSpan = Singleton<Timers>.Instance.timeLeftFresh(mercType);
		// Hours come from TotalHours, so 1 day 3:05:09 shows as "27:05:09" rather than wrapping.
		timeText.text = Singleton<LocalizationManager>.Instance.Get("shop.offer_expires_in") + " " + string.Format("{0:00}:{1:00}:{2:00}", Math.Floor(timeSpan.TotalHours), timeSpan.Minutes, timeSpan.Seconds);

		if (timeSpan.TotalSeconds <= 0) {
			OfferEnded();
		}
		else {
			yield return new WaitForSeconds(1f);
			yield return StartCoroutine("updateTimerCoroutine");
		}
	}

	void UpdateTimer() {
	}

	void OfferEnded() {
		Debug.Log(keyWord + " offer ended");
		ended = true;
		transform.DOScale(Vector3.zero, 0.5f).SetTarget(gameObject);
		DOVirtual.DelayedCall(0.5f, () => {
			if (refresh != null) {
				refresh();
			}
			Destroy(gameObject);
		}).SetTarget(gameObject);
	}

	public void OnPointerDown(PointerEventData data) {
		mainImage.rectTransform.DOPunchScale(-Vector3.one / 5, 0.25f).OnComplete(() => mainImage.rectTransform.localScale = Vector3.one).SetTarget(gameObject);
	}

	public void OnPointerUp(PointerEventData data) {
	}

	public void OnPointerClick(PointerEventData data) {
		if (ended) {
			return;
		}
		mainImage.rectTransform.DOPunchScale(Vector3.one / 5, 0.25f).OnComplete(() => mainImage.rectTransform.localScale = Vector3.one).SetTarget(gameObject);

		showOffer(keyWord);
	}

	public static void showOffer(string keyWord) {
		// The static field loads the prefab from Resources once and shares it across all banners.
		if (prefab == null) {
			prefab = Resources.Load("Prefabs/OfferDetails");
		}
		GameObject panel = Instantiate(prefab as GameObject);

		panel.transform.SetParent(SharedPanel.Instance.transform);
		panel.transform.localScale = Vector3.one;
		panel.transform.localPosition = Vector3.zero;
		panel.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		panel.GetComponent<OfferDetails>().KeyWord = keyWord;
	}
}
