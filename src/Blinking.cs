/*
 * Cycles an Image through a list of colours with DOTween, one colour per step. After a set number
 * of steps it restores the first colour and, depending on its flags, disables the image, removes
 * itself and destroys the object. Start builds a fade colour pair when autoFadeAlpha is below 1,
 * then runs NextStep, which tweens, waits and restarts itself for the next step.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Blinking : MonoBehaviour
{
	public Color[] colors;

	public bool destroyOnFinish;

	private int currentStep;

	private Image image;

	public float time = 1f;

	public int steps = -1;

	public bool disableOnFinish = true;

	public bool kill = true;

	public float autoFadeAlpha = 1f;

	private int currentColor = -1;

	public Blinking(Color[] _colors = null, float _time = 1f, int _steps = -1, bool _disableOnFinish = true, bool _kill = true, bool _destroyOnFinish = false, float _autoFadeAlpha = 1f)
	{
		colors = _colors;
		time = _time;
		steps = _steps;
		disableOnFinish = _disableOnFinish;
		kill = _kill;
		destroyOnFinish = _destroyOnFinish;
		autoFadeAlpha = _autoFadeAlpha;
	}

	private void Start()
	{
		image = GetComponent<Image>();
		// With autoFadeAlpha 0 and an opaque colour, the second colour is the same colour at alpha
		// 0, so the image fades out and back in.
		if (autoFadeAlpha < 1f)
		{
			colors = new Color[2]
			{
				image.color,
				image.color + new Color(0f, 0f, 0f, autoFadeAlpha - 1f)
			};
		}
		currentStep = 0;
		image.gameObject.SetActive(value: true);
		image.enabled = true;
		StartCoroutine("NextStep");
	}

	private IEnumerator NextStep()
	{
		currentColor++;
		if (currentColor >= colors.Length)
		{
			currentColor = 0;
		}
		image.DOColor(colors[currentColor], time).SetTarget(image.gameObject);
		yield return new WaitForSeconds(time);
		currentStep++;
		// steps below zero loops forever, steps 0 ends after one step, and steps 9 ends after
		// nine.
		if (steps < 0 || (steps > 0 && currentStep < steps))
		{
			yield return StartCoroutine("NextStep");
			yield break;
		}
		image.color = colors[0];
		if (disableOnFinish)
		{
			image.enabled = false;
		}
		if (kill)
		{
			UnityEngine.Object.Destroy(this);
		}
		if (destroyOnFinish)
		{
			UnityEngine.Object.Destroy(image.gameObject);
		}
	}

	private void OnDestroy()
	{
		StopAllCoroutines();
	}
}
