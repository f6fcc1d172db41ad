/*
 * Shows the DNA count and animates it when it changes. Start subscribes to DNAs.OnChanged and
 * writes the current value; each change plays a gain sound and either sets the text or counts
 * toward the new value, and OnDestroy kills the tween and unsubscribes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class DnasBar : MonoBehaviour
	{
		[SerializeField] Text counter = null;

		RectTransform iconRect = null;
		int displayValue = 0;
		Tweener tween = null;

		void Start()
		{
			iconRect = transform.Find("Icon").GetComponent<RectTransform>();

			Singleton<DNAs>.Instance.OnChanged += OnDnasChanged;
			SetText(Singleton<DNAs>.Instance.Value);
		}

		public RectTransform getIconRect()
		{
			return iconRect;
		}

		void OnDestroy()
		{
			if (tween != null)
				tween.Kill();

			Singleton<DNAs>.Instance.OnChanged -= OnDnasChanged;
		}

		void OnDnasChanged(int newValue, int delta)
		{
			// Sound only for gains while the bar is visible in the hierarchy.
			if(delta > 0 && gameObject.activeInHierarchy)
				SingletonMonoBehaviour<SoundManager>.Instance.MoneyGain();

			if (tween != null)
				tween.Kill();

			// A change of 0 or 1 is set at once; larger ones count up or down over 0.5s with
			// OutCubic easing.
			if (Mathf.Abs(newValue - displayValue) <= 1)
				SetText(newValue);
			else
				tween = DOTween.To(() => displayValue, (v) => SetText(v), newValue, 0.5f).SetTarget(gameObject).SetEase(Ease.OutCubic).OnKill(() => tween = null);
		}

		void SetText(int newValue)
		{
			displayValue = newValue;
			counter.text = newValue.ToString();
		}
	}
}
