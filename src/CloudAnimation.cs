/*
 * Drives a cloud save/load indicator by playing an animator state and spawning four digit texts
 * cloned from a template, which rise or fall in endless loops showing a random 0 or 1. Stop
 * destroys the current digits and shrinks the animator to zero. startDigits calls Stop first, so
 * digits from an earlier play never pile up. setScale kills any running scale tween before
 * starting a new one.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CloudAnimation : MonoBehaviour
{
	public Animator animator;

	public RectTransform zero;

	private Vector2 xRange = new Vector2(-2f, 3f);

	private List<RectTransform> digits;

	private void Start()
	{
		base.transform.gameObject.AddComponent<PixelSnapping>();
	}

	public void PlayAnimation(bool up)
	{
		animator.Play((!up) ? "CloudLoading" : "CloudSaving");
		startDigits(up);
	}

	public void Stop()
	{
		if (digits != null)
		{
			foreach (RectTransform digit in digits)
			{
				if (digit.gameObject != null)
				{
					DOTween.Kill(digit.gameObject);
					UnityEngine.Object.Destroy(digit.gameObject);
				}
			}
		}
		digits = new List<RectTransform>();
		setScale(0f);
	}

	private void startDigits(bool up)
	{
		Stop();
		if (!(zero == null))
		{
			zero.gameObject.SetActive(value: true);
			for (int i = 0; i < 4; i++)
			{
				RectTransform rectTransform = UnityEngine.Object.Instantiate(zero.transform).gameObject.GetComponent<RectTransform>();
				rectTransform.SetParent(base.transform);
				rectTransform.localScale = Vector3.one;
				rectTransform.gameObject.SetActive(value: true);
				Text digitText = rectTransform.GetComponent<Text>();
				refreshText(digitText);
				float startValue = -1f;
				float endValue = -1f;
				// When up, digits travel from y -10 to -1, otherwise from -1 to -10, each with its
				// own random duration between 0.5 and 1.5 seconds.
				if (up)
				{
					startValue = -10f;
				}
				else
				{
					endValue = -10f;
				}
				rectTransform.anchoredPosition = new Vector2(randomX, startValue);
				rectTransform.DOAnchorPosY(endValue, UnityEngine.Random.Range(0.5f, 1.5f), snapping: true).SetLoops(-1).OnStepComplete(delegate
				{
					// Each loop restart moves the digit to a new random x in [-2, 3] and redraws
					// its bit.
					rectTransform.anchoredPosition = new Vector2(randomX, startValue);
					refreshText(digitText);
				})
					.SetTarget(rectTransform.gameObject);
				digits.Add(rectTransform);
			}
			// The template is hidden again after cloning, so only the copies show.
			zero.gameObject.SetActive(value: false);
		}
	}

	private float randomX => UnityEngine.Random.Range(xRange.x, xRange.y);

	private void refreshText(Text t)
	{
		// A roll of Range(0, 10) at or below 5 gives "1", otherwise "0".
		t.text = ((!(UnityEngine.Random.Range(0f, 10f) <= 5f)) ? "0" : "1");
	}

	public void setScale(float value)
	{
		DOTween.Kill(animator.transform);
		animator.transform.DOScale(value, 0.35f).SetTarget(animator.transform).SetEase((!(value == 0f)) ? Ease.OutBack : Ease.InBack);
	}
}
