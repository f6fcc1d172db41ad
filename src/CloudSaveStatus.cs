/*
 * Polls the cloud saver's flags once a second while online and turns them into visuals. An error
 * image blinks when an error first appears, and the cloud animation plays when loading or saving
 * starts and stops. CheckStatus reschedules itself by name, so the StopAllCoroutines in OnEnable
 * cancels any earlier chain before a new one starts.
 */
using System.Collections;
using DG.Tweening;
using AlvoRo;
using UnityEngine;
using UnityEngine.UI;

public class CloudSaveStatus : SingletonMonoBehaviour<CloudSaveStatus>
{
	[SerializeField]
	private CloudAnimation animation;

	[SerializeField]
	private Image errorImage;

	private CloudSaver cloudSaver;

	private bool lastSavingStatus;

	private bool lastLoadingStatus;

	private void Start()
	{
		animation.setScale(0f);
	}

	private void OnEnable()
	{
		cloudSaver = Singleton<CloudSaver>.Instance;
		animation.setScale(0f);
		errorImage.enabled = false;
		StopAllCoroutines();
		StartCoroutine("CheckStatus");
	}

	private IEnumerator CheckStatus()
	{
		if (InternetChecker.InternetIsON)
		{
			// The Blinking added here fades the alpha 9 times at 0.3 s each (2.7 s) and then
			// disables the image. If the error persists, the check after the 3 s wait finds the
			// image disabled and blinks it again.
			if (cloudSaver.errorOnLastOperation && !errorImage.enabled)
			{
				enableImage(errorImage, status: true, 3f);
				if (errorImage.gameObject.GetComponent<Blinking>() != null)
				{
					// Any existing Blinking is removed so two never run on the same image.
					UnityEngine.Object.Destroy(errorImage.gameObject.GetComponent<Blinking>());
				}
				Blinking blinking = errorImage.gameObject.AddComponent<Blinking>();
				blinking.autoFadeAlpha = 0f;
				blinking.steps = 9;
				blinking.time = 0.3f;
				blinking.disableOnFinish = (blinking.kill = true);
				yield return new WaitForSeconds(3f);
				StartCoroutine("CheckStatus");
				yield break;
			}
			enableImage(errorImage, cloudSaver.errorOnLastOperation);
			if (lastLoadingStatus != cloudSaver.loadingRightNow)
			{
				lastLoadingStatus = cloudSaver.loadingRightNow;
				playAnimation(up: false, cloudSaver.loadingRightNow, 10f);
			}
			if (lastSavingStatus != cloudSaver.savingRightNow)
			{
				lastSavingStatus = cloudSaver.savingRightNow;
				playAnimation(up: true, cloudSaver.savingRightNow, 10f);
			}
		}
		yield return new WaitForSeconds(1f);
		StartCoroutine("CheckStatus");
	}

	private void enableImage(Image image, bool status, float resetIn = 0f)
	{
		if (image.enabled != status)
		{
			image.enabled = status;
		}
	}

	private void playAnimation(bool up, bool isEnabled = true, float resetIn = 0f)
	{
		if (!isEnabled)
		{
			animation.Stop();
			return;
		}
		// The delayed hide below is targeted at the animation's object, so this kill cancels a
		// pending hide from an earlier start before the new 10-second timer is set.
		DOTween.Kill(animation.gameObject);
		animation.PlayAnimation(up);
		animation.setScale(1f);
		DOVirtual.DelayedCall(resetIn, delegate
		{
			animation.setScale(0f);
		}).SetTarget(animation.gameObject);
	}

	private void Update()
	{
	}
}
