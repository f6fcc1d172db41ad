/*
 * A boost button that slides into place, shows either a localized boost offer or a countdown, and
 * runs action when clicked. The activated setter swaps sprites and enables the button. It also
 * rewrites the text through setDefaultText, so SetSeconds has to come after it for the countdown
 * to stay visible.
 */
using System;
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TimeBoostButtonBig : MonoBehaviour
{
	[SerializeField]
	private Text text;
	[SerializeField]
	private Image bg;
	[SerializeField]
	private Image icon;
	[SerializeField]
	private Sprite activeSprite;
	[SerializeField]
	private Sprite inactiveSprite;
	[SerializeField]
	private Sprite activeIcon;
	[SerializeField]
	private Sprite inactiveIcon;
	[SerializeField]
	private String activeTag;
	[SerializeField]
	private String inactiveTag;

	[SerializeField]
	private ButtonFeedback button;

	private float defaultY;

	void Awake()
	{
		if (InternetChecker.InternetIsON)
		{
			// The rest of Awake still runs after this, so the slide-in tween is set up either way.
			gameObject.SetActive(false);
		}

		RectTransform rect = GetComponent<RectTransform>();
		defaultY = rect.anchoredPosition.y;
		// Starts 60 units below its layout position and rises back over 0.5 s after a 0.4 s delay.
		rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, defaultY - 60);
		rect.DOAnchorPosY(defaultY, 0.5f, true)
		    .SetDelay(0.4f)
		    .SetEase(Ease.OutBack);
	}

	void OnClick()
	{
		if (action != null)
		{
			action();
		}
	}

	public System.Action action = null;

	public void SetSeconds(int sec)
	{
		TimeSpan t = TimeSpan.FromSeconds(sec);
		text.text = Singleton<LocalizationManager>.Instance.Get(inactiveTag) + "" + "\n";
		text.text += "<color=#FED004FF><size=10>";
		// Shows minutes:seconds under one hour, and hours:minutes:seconds otherwise: 3725 s reads
		// "01:02:05".
		text.text += t.Hours > 0 ?
		  String.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds) :
		  String.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
		text.text += "</size></color>";
	}

	public bool activated
	{
		set
		{
			// true selects the inactive sprites and disables the button; false selects the active
			// ones.
			bg.overrideSprite = value ? inactiveSprite : activeSprite;
			icon.overrideSprite = value ? inactiveIcon : activeIcon;
			button.interactable = button.enabled = !value;
			setDefaultText();
		}
	}

	void setDefaultText()
	{
		string currentText = Singleton<LocalizationManager>.Instance.Get(activeTag);
		// Puts the boost length in hours into the localized text: 7200 seconds gives 2.
		currentText = String.Format(currentText, (Timers.boostUpSeconds / 60 / 60));
		text.text = currentText;
	}

	private void Update()
	{

	}
}
