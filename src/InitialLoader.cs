/*
 * Fades in the startup logo, initializes localization, asks for consent in a popup and preloads
 * the "loader" scene additively while holding back its activation. Start runs these steps in
 * order. Check polls until the load is ready and the consent flag in PlayerPrefs is 1, then
 * activates the scene and destroys this object a second later, whose OnDestroy unloads "initial".
 * GDPR re-opens the popup every half second while the flag stays 0, sharing popup and answered
 * with the popup callbacks.
 */
using System.Collections;
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InitialLoader : SingletonMonoBehaviour<InitialLoader> {
	[SerializeField] private Image logo;
	[SerializeField] private bool loadNextScene = true;

	private AsyncOperation sceneLoading;
	private DSPopup popup;
	private bool answered;

	IEnumerator Start() {
		// Alpha 0 here is what the DOColor tween below fades up to full opacity.
		logo.color = new Color(1, 1, 1, 0);
		yield return new WaitForSeconds(0.25f);

		yield return new WaitForEndOfFrame();
		logo.DOColor(new Color(1, 1, 1, 1), 0.5f);

		yield return new WaitForSeconds(0.5f);

		Singleton<LocalizationManager>.Instance.Init();
		Debug.Log("Localization Init " + Singleton<LocalizationManager>.Instance.Get("upgrade.msg1"));

		yield return new WaitForSeconds(0.2f);
		// GetInt returns 0 for a missing key, so a first launch shows the popup.
		if (PlayerPrefs.GetInt("GDPR") == 0) {
			StartCoroutine(GDPR());
		}

		yield return new WaitForEndOfFrame();
		if (!loadNextScene) {
			yield break;
		}

		// Load the next scene asynchronously
		sceneLoading = SceneManager.LoadSceneAsync("loader", LoadSceneMode.Additive);
		// While this is false Unity stops load progress at 0.9, which is the threshold Check waits
		// for.
		sceneLoading.allowSceneActivation = false;

		yield return new WaitForEndOfFrame();
		yield return StartCoroutine(Check());
	}

	IEnumerator Check() {
		yield return new WaitForSeconds(Random.Range(0.3f, 0.5f));

		// Retries every 0.3 to 0.5 seconds, so the scene switch waits for both the finished load
		// and an accepted popup.
		if (sceneLoading != null && sceneLoading.progress >= 0.9f && PlayerPrefs.GetInt("GDPR") == 1) {
			StopAllCoroutines();
			sceneLoading.allowSceneActivation = true;

			DOVirtual.DelayedCall(1f, () => {
				Destroy(gameObject);
			});
		}
		else {
			yield return StartCoroutine(Check());
		}
	}

	void OnDestroy() {
		SceneManager.UnloadSceneAsync("initial");
	}

	IEnumerator GDPR() {
		yield return new WaitForFixedUpdate();
		if (popup == null && !answered) {
			Debug.Log("Showing GDPR Popup" + Time.time);
			popup = DSPopup.Create(Singleton<LocalizationManager>.Instance.Get("gdpr_title"), Singleton<LocalizationManager>.Instance.Get("gdpr_body"), Singleton<LocalizationManager>.Instance.Get("gdpr_accept"), Singleton<LocalizationManager>.Instance.Get("gdpr_read"), true);
			popup.YesCallback = delegate {
				// answered stops GDPR from opening another popup during the half second before the
				// flag is written.
				answered = true;
				DOVirtual.DelayedCall(0.5f, () => {
					PlayerPrefs.SetInt("GDPR", 1);
				});
			};
			popup.NoCallback = delegate {
				Application.OpenURL(@"https://www.talrinix.com/privacy/");
			};

			// Clearing popup lets the next GDPR pass open a fresh one if the flag is still 0, for
			// example after the read button.
			popup.AnyCallback = delegate {
				popup = null;
			};
		}

		yield return new WaitForSeconds(0.5f);
		if (PlayerPrefs.GetInt("GDPR") == 0) {
			yield return StartCoroutine(GDPR());
		}
	}
}
