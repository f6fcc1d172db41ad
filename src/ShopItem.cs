/*
 * Shows one shop tile for a ProductDescription and handles taps on it. setProductInfo fills in the
 * title, sprite and price. For in-app products it starts refreshPrice, which asks ShopHandler for
 * a price string once a second and shows animated dots meanwhile; it may also add a discount
 * badge. A tap either starts an in-app purchase through ShopHandler, with canceled and consumed
 * re-enabling the tile, or pays in DNA through OnProductPurchased. clickAllowed, set by
 * disableButton, gates both pointer handlers, and OnDestroy removes the tweens and handler
 * subscriptions.
 */
using System.Collections;
using System.Text.RegularExpressions;
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
	[SerializeField] private SpriteHolder StaticShopProducts;
	[SerializeField] private Image mainImage;
	[SerializeField] private Text titleText;
	[SerializeField] private Text priceText;
	[SerializeField] private RectTransform priceBarRect;
	public Object prefabToLoad;
	public bool inappMode { get; private set; }

	[SerializeField] private RectTransform priceIcon;
	private RectTransform rectT;
	private RectTransform imageRect;
	private Vector3 defaultImageScale;
	public System.Action clickAction;
	private ProductDescription product;

	void Start() {
		rectT = GetComponent<RectTransform>();

		imageRect = mainImage.GetComponent<RectTransform>();
		// The original scale is kept so both punch tweens can snap the image back to it exactly.
		defaultImageScale = imageRect.localScale;
	}

	void Update() {
	}

	public void setProductInfo(ProductDescription product) {
		this.product = product;

		titleText.text = "+" + Singleton<LocalizationManager>.Instance.Get("shop." + product.key);
		mainImage.sprite = StaticShopProducts.GetSprite(product.key);
		mainImage.SetNativeSize();

		// Taken from Store.isPresented for the product's inapp id; it decides how the price is
		// shown and which purchase path a click takes.
		inappMode = Store.isPresented(product.inapp);

		priceIcon.gameObject.SetActive(!inappMode);
		if (inappMode) {
			priceText.supportRichText = true;
			priceText.text = "";
			// Stopping first keeps a repeated setProductInfo from running two price loops at once.
			StopAllCoroutines();
			StartCoroutine("refreshPrice");

			if (Application.internetReachability == NetworkReachability.NotReachable) {
				disableButton();
			}

			if (product.productType == ProductTypes.Case || product.productType == ProductTypes.Dna) {
				// The per-unit price in USD is compared with the store's maximal per-unit price.
				// Example: USD 10 for 20 units gives 0.5; against a maximum of 1, percent is 100 -
				// 50 = 50 and the badge reads "-50%".
				var priceCountPerOne = ((float) product.USD / product.productCount);
				var maximalPrice = product.productType == ProductTypes.Case
					? Store.maximalChestPrice
					: Store.maximalDnaPrice;
				var percent = 100 - (priceCountPerOne / maximalPrice) * 100;
				percent = Mathf.Round(percent);
				// The badge appears only when the tile is strictly cheaper than the maximum.
				if (priceCountPerOne < maximalPrice) {
					var sale = RoundWithCount.CreateRound(transform, new Vector2(20, 15));
					sale.SetText("-" + percent + "%");
				}
			}
		}
		else {
			priceText.text = product.priceCount.ToString();
		}
	}

	IEnumerator refreshPrice() {
		var priceStr = Singleton<ShopHandler>.Instance.GetProductCost(product.inapp);
		// An empty string means the price is not known yet, so the loop waits a second, adds a dot
		// and asks again.
		if (priceStr == string.Empty) {
			yield return new WaitForSeconds(1f);
			priceText.text = getDots(priceText.text);
			StartCoroutine("refreshPrice");
		}
		else {
			priceText.text = priceStr;

			priceBarRect.transform.DOLocalJump(priceBarRect.transform.localPosition, 1f, 1, 0.2f);
			// Dims the tile and blocks clicks, then restores full white and clicks after 0.1 s.
			disableButton(0.1f);
		}
	}

	private string getDots(string currentStr) {
		// Cycles the placeholder "" → "." → … → "....." and then back to ".".
		if (currentStr.Length < 5) {
			currentStr += ".";
		}
		else {
			currentStr = ".";
		}
		return currentStr;
	}

	/// <summary>
	/// Removes zero decimals, then wraps digits in large bold tags and other characters in smaller
	/// ones. Example: "1,00 RUB" becomes "1 руб", then a size 5 spacer, a bold size 10 "1", a size
	/// 3 spacer before the space, and size 8 characters.
	/// </summary>
	public static string formatPrice(string text) {
		// The (?!\d) lookahead leaves prices such as "1,05" untouched.
		text = Regex.Replace(text, ",00(?!\\d)", "");
		text = Regex.Replace(text, ",0(?!\\d)", "");
		text = Regex.Replace(text, "\\.00(?!\\d)", "");
		text = Regex.Replace(text, "\\.0(?!\\d)", "");
		text = text.Replace("RUB", "руб");

		var chars = text.ToCharArray();
		var richText = "";
		var firstDigitPos = -1;
		var firstSymbolPos = -1;
		for (int i = 0; i < chars.Length; i++) {
			var c = chars[i];

			int digit;
			if (int.TryParse(c.ToString(), out digit)) {
				if (firstDigitPos == -1) {
					firstDigitPos = i;
					richText += "<size=5>  </size>";
				}
				richText += "<size=10><b>" + c + "</b></size>";
			}
			else {
				// Commas and dots never count as the first symbol, so the small spacer lands
				// before the currency text.
				if (!c.ToString().Equals(",") && !c.ToString().Equals(".")) {
					if (firstSymbolPos == -1) {
						firstSymbolPos = i;
						richText += "<size=3>  </size>";
					}
				}
				richText += "<size=8>" + c + "</size>";
			}
		}

		return richText;
	}

	public void OnPointerDown(PointerEventData data) {
		if (clickAllowed) {
			imageRect
				.DOPunchScale(-Vector3.one/5, 0.25f)
				.OnComplete(() => imageRect.localScale = defaultImageScale)
				.SetTarget(gameObject);
		}
	}

	public void OnPointerUp(PointerEventData data) {
	}

	private bool clickAllowed = true;

	private void disableButton(float enableIn = -1f) {
		mainImage.raycastTarget = clickAllowed = false;
		// Subtracting white/5 lowers every channel, alpha included, by 0.2. With the default -1
		// the tile stays disabled until a later call re-enables it.
		mainImage.color -= Color.white / 5;
		if (enableIn >= 0) {
			DOVirtual.DelayedCall(enableIn, () => {
				mainImage.color = Color.white;
				mainImage.raycastTarget = clickAllowed = true;
			}).SetTarget(mainImage);
		}
	}

	public void OnPointerClick(PointerEventData data) {
		if(!clickAllowed)
			return;
			
		if (clickAction != null) {
			clickAction();
		}

		// Removes any running punch from OnPointerDown before the opposite punch starts.
		DOTween.Kill(gameObject);
		imageRect
			.DOPunchScale(Vector3.one/5, 0.25f)
			.OnComplete(() => imageRect.localScale = defaultImageScale)
			.SetTarget(gameObject);

		SingletonMonoBehaviour<SoundManager>.Instance.ButtonClick();
		print("inappMode " + inappMode);
		if (inappMode) {
			if (InternetChecker.InternetIsON) {
				// Removing before adding keeps repeated clicks from subscribing the handlers
				// twice.
				Singleton<ShopHandler>.Instance.extraCallbackOnCancel -= canceled;
				Singleton<ShopHandler>.Instance.extraCallbackOnConsume -= consumed;

				Singleton<ShopHandler>.Instance.extraCallbackOnCancel += canceled;
				Singleton<ShopHandler>.Instance.extraCallbackOnConsume += consumed;

				Singleton<ShopHandler>.Instance.PurchaseInappByDescription(product);
				// There is no timer here, so only canceled or consumed re-enable the tile.
				disableButton();
			}
		}
		else {
			OnProductPurchased();
		}
	}

	void canceled() {
		disableButton(0.1f);
		Debug.Log("ShopItem " + product.key + " purchase canceled");
	}

	void consumed() {
		disableButton(0.1f);
	}

	/// <summary>
	/// A price type other than Dna leaves purchaseSuccess false, so it takes the failure branch
	/// with the reclick sound.
	/// </summary>
	void OnProductPurchased() {
		if (!inappMode) {
			var purchaseSuccess = false;
			if (product.priceType == ProductTypes.Dna) {
				if (Singleton<DNAs>.Instance.Value >= product.priceCount) {
					Singleton<DNAs>.Instance.SpendDna(product.priceCount, "Shop." + product.key);
					purchaseSuccess = true;
				}
				else {
					SharedPanel.Instance.ShakeDnaBar();
				}
			}

			if (!purchaseSuccess) {
				SingletonMonoBehaviour<SoundManager>.Instance.ArsenaReclick();
				return;
			}

			if (product.productType == ProductTypes.Credits) {
				Singleton<Credits>.Instance.Value += product.productCount;
			}
		}
	}

	/// <summary>
	/// Returns 0 until Start has cached the RectTransform.
	/// </summary>
	public float y {
		get {
			if (rectT == null)
				return 0;

			return rectT.anchoredPosition.y;
		}
	}


	void OnDestroy() {
		StopAllCoroutines();
		DOTween.Kill(gameObject);
		DOTween.Kill(mainImage);

		// Unsubscribing keeps the ShopHandler singleton from calling into a destroyed tile.
		Singleton<ShopHandler>.Instance.extraCallbackOnCancel -= canceled;
		Singleton<ShopHandler>.Instance.extraCallbackOnConsume -= consumed;
	}
}
