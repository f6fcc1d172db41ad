/*
 * Shows a value/max fill bar with a text count, and swaps to green sprites with a bouncing arrow
 * once the bar is full. Init can be called again at any time. Each call recomputes the fill,
 * restores the captured default sprite and arrow position, and kills every tween targeted at this
 * object before it restarts the arrow loop. A press acts only when the bar is full and clickAction
 * is set.
 */
using System;
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour, IPointerDownHandler
{
	[SerializeField]
	RectTransform mask;
	[SerializeField]
	Text count;
	[SerializeField]
	Image arrow;
	[SerializeField]
	SpriteHolder cardCoverSpriteHolder;

	RectTransform rect;
	Vector2 defaultArrowPos;
	/// <summary>
	/// Runs after the blue flash ends. A later Init kills that pending call, because it shares the
	/// gameObject target.
	/// </summary>
	public Action clickAction = null;

	private float percent = 0;
	private Sprite defaultSprite = null;

	/// <summary>
	/// Fills the bar by value/max. Text divides both by divisor, and only value is floored:
	/// 1500/2000 with divisor 1000 reads "1/2" and fills 75%.
	/// </summary>
	public void Init(int value, int max, string suffix = "", float divisor = 1f, bool changeSprite = true)
	{
		rect = GetComponent<RectTransform>();
		if (defaultSprite == null)
		{
			// The first Init captures the bar's original sprite, so it runs before any green or
			// blue sprite swap.
			defaultSprite = mask.GetComponentInChildren<Image>().sprite;
		}
		count.text = Mathf.Floor(value / divisor) + suffix + "/" + (max / divisor) + suffix;
		// Float division; a max of 0 gives Infinity or NaN.
		percent = value / (float)max;
		// At 75% on a bar 200 wide, the mask width becomes 150.01.
		mask.sizeDelta = new Vector2(percent * rect.sizeDelta.x + 0.01f, mask.sizeDelta.y);
		arrow.gameObject.SetActive(percent >= 1);

		if (changeSprite)
		{
			if (percent >= 1)
			{
				setSpriteColorKeyword("green");
			}
			else
			{
				setDefaultSprite();
			}
		}

		var arrowRect = arrow.GetComponent<RectTransform>();
		if (defaultArrowPos.Equals(Vector2.zero))
		{
			defaultArrowPos = arrowRect.anchoredPosition;
		}
		arrowRect.anchoredPosition = defaultArrowPos;
		// This stops the previous arrow loop, so repeated Init calls never stack punches.
		DOTween.Kill(gameObject);
		if (percent >= 1)
		{
			// Loops forever until the next Init or OnDestroy kills it.
			arrowRect.DOPunchAnchorPos(Vector2.up * 3, 1f, 1).SetDelay(1).SetEase(Ease.InOutElastic).SetLoops(-1).SetTarget(gameObject);
		}
	}

	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}

	void setDefaultSprite()
	{
		mask.GetComponentInChildren<Image>().sprite = defaultSprite;
	}

	void setSpriteColorKeyword(string keyword)
	{
		arrow.sprite = cardCoverSpriteHolder.GetSprite("arrow_" + keyword);
		mask.GetComponentInChildren<Image>().sprite = cardCoverSpriteHolder.GetSprite("progress_bar_" + keyword);
	}

	public bool touchable
	{
		set
		{
			// Turning this off stops the bar image from catching pointer raycasts.
			mask.GetComponentInChildren<Image>().raycastTarget = value;
		}
	}

	public void OnPointerDown(PointerEventData data)
	{
		if (percent >= 1 && clickAction != null)
		{
			// Flashes blue for 0.1 s, then returns to green and runs clickAction.
			setSpriteColorKeyword("blue");
			DOVirtual.DelayedCall(0.1f, () =>
			{
				setSpriteColorKeyword("green");
				clickAction();
			}).SetTarget(gameObject);
		}
	}

	private void OnDestroy()
	{
		DOTween.Kill(gameObject);
	}
}
