/*
 * Runs the boot scene. The Start coroutine sets up the screen, initializes and parses the game's
 * singleton data stores, then begins loading the "alvoro" scene asynchronously with activation
 * held back. Check polls that load; near its end it runs lastPreparations, which waits on online
 * integration and cloud saves through a chain of self-restarting polling coroutines and grants
 * map-card rewards. It then plays an intro whose end lets the scene activate. The abortLoading
 * flag is shared by all these coroutines: a failed connection or a cleared profile sets it and
 * runs Start again, and every waiting step checks it and stops.
 */
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using AlvoRo.Analytics;
using System;

namespace AlvoRo
{
	public class Loader : MonoBehaviour
	{
		[SerializeField]
		private Image loadingBar;

		[SerializeField]
		private GameObject logoHCObject;

		[SerializeField]
		private Image fade;

		[SerializeField]
		private Transform introTransform;

		[SerializeField]
		private AudioSource audioSource;

		[SerializeField]
		private RectTransform splashImage;

		[SerializeField]
		private Text loadingStatus;

		[SerializeField]
		private UnityEngine.Object AnalyticsPrefab;

		/// <summary>
		/// Null until the first full pass of Start; being non-null is what stops a rerun of Start
		/// from loading the scene twice.
		/// </summary>
		private AsyncOperation sceneLoading;

		/// <summary>
		/// Reset by AnimateLoader each time a full second has passed, so the bonus grows by 0.004
		/// about once per second.
		/// </summary>
		private DateTime startLoadingTime;
		/// <summary>
		/// Read by Update so that a tap skips the intro only while it is playing.
		/// </summary>
		private bool introInProgress;

		/// <summary>
		/// Set by a failed connection or a cleared profile; each waiting coroutine checks it after
		/// a wait and stops, while a new Start pass continues the load.
		/// </summary>
		private bool abortLoading;

		/// <summary>
		/// Screen size captured before any resolution change, so it keeps the device's full size
		/// even after halving.
		/// </summary>
		public static Vector2 defaultResolution;

		private float divisor = 1.1f;                      // Задержка на загружательной сцене
		private float additLoadingBonus;                    // Дополнительная задержка, в зависимости от сервисной информации (Сохранялки, инапп покупки)
		/// <summary>
		/// Value last given to the bar; once it reaches 1, the progress setter ignores all later
		/// values.
		/// </summary>
		private float _progress;
		private float firstProgress;           // Предыдущий прогресс загрузки сцены (до 1-го)
		private float targetProgress;			// Таргет прогресса загрузки сцены (до 1-го)

		#region Unity things
		// Use this for initialization
		IEnumerator Start ()
		{
			loadingStatus.gameObject.SetActive (false);
			setLoadingStatus ("", "#ffffffff");


			// The frame rate is set first because the half resolution below copies it as its
			// refresh rate.
			Application.targetFrameRate = 60;
			Time.timeScale = 1f;
			Screen.orientation = ScreenOrientation.Portrait;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			yield return new WaitForSeconds (0.5f);

			string resolutions = "";
			foreach(Resolution res in Screen.resolutions)
			{
				resolutions += "[" + res.width + ":" + res.height + "]\n";
			}

			defaultResolution = new Vector2 (Screen.width, Screen.height);

			Resolution smallerResolution = default(Resolution);
			// Halves the current size, e.g. 1080x2160 becomes 540x1080.
			smallerResolution.width = (int)defaultResolution.x / 2;
			smallerResolution.height = (int)defaultResolution.y / 2;
			smallerResolution.refreshRate = Application.targetFrameRate;

			yield return new WaitForEndOfFrame ();
			bool needSetResolution = false;
			// A stored "Settings.FullResolution" of 0 forces half resolution and any other stored
			// value keeps full size; with no stored value, the screen is halved only when the half
			// height is at least 1024 (540x1080 qualifies, 720x1280 gives 640 and does not).
			if(PlayerPrefs.HasKey("Settings.FullResolution")){
				needSetResolution = PlayerPrefs.GetInt ("Settings.FullResolution") == 0;
			}
			else if(smallerResolution.height >= 1024)
			{
				needSetResolution = true;
			}

			if(needSetResolution)
			{
				Screen.SetResolution (smallerResolution.width, smallerResolution.height, true, smallerResolution.refreshRate);
				Debug.Log ("<color=white>Set new resolution </color>"+smallerResolution);
				yield return new WaitForSeconds (0.3f);
			}

			yield return new WaitForEndOfFrame ();
			// Subtracting the current alpha leaves the fade image fully transparent while keeping
			// its RGB.
			fade.color -= new Color (0f, 0f, 0f, fade.color.a);

			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToPortrait = true;

			Screen.orientation = ScreenOrientation.AutoRotation;

			yield return new WaitForSeconds (0.35f);

			introInProgress = false;
			introTransform.gameObject.SetActive (false);
			yield return new WaitForSeconds (0.1f);

			yield return new WaitForEndOfFrame ();

			// Runs before any store is initialized, so the one-time update flags it sets are
			// already in place when those stores and restoreMapCards read them.
			checkVersions ();

			setLoadingStatus ("loading older configs", "ffffff");
			yield return new WaitForSeconds (0.05f);
			Credits.Instance.Init ();
			DNAs.Instance.Init ();
			yield return new WaitForSeconds (0.05f);
			Locations.Instance.Init ();
			yield return new WaitForSeconds (0.05f);
			Monsters.Instance.Init ();
			yield return new WaitForSeconds (0.05f);
			GlobalInventory.Instance.Init ();
			yield return new WaitForSeconds (0.1f);
			Timers.Instance.Init ();

			yield return new WaitForSeconds (0.05f);

			setLoadingStatus ("loading new configs", "ff00ff");
			yield return StartCoroutine (loadNewConfigs ());

			// The parser list is cleared before registering so that a second Start pass after an
			// abort does not register each parser twice.
			ConfigLoader.Instance.Clear ();

			List<IConfigParser> parsers = new List<IConfigParser> ();
			parsers.Add (Locations.Instance);
			parsers.Add (Spaceship.Instance);
			parsers.Add (Monsters.Instance);
			parsers.Add (Quests.Instance);
			parsers.Add (Cards.Instance);
			parsers.Add (Items.Instance);
			parsers.Add (AmmoTerminalData.Instance);
			parsers.Add (GlobalParamsManager.Instance);
			parsers.Add (MapCards.Instance);
			parsers.Add (Store.Instance);
			parsers.Add (Offers.Instance);

			foreach (IConfigParser parser in parsers) 
			{
				ConfigLoader.Instance.AddParser (parser);
			}

			// Parsing runs after all Init calls and loadNewConfigs, then each store's Load reads
			// saved player state on top of the parsed configs.
			ConfigLoader.Instance.Load ();

			yield return new WaitForSeconds (0.15f);
			Locations.Instance.Load ();
			yield return new WaitForSeconds (0.15f);
			Monsters.Instance.Load ();
			yield return new WaitForSeconds (0.15f);
			Mercenaries.Instance.Load ();
			yield return new WaitForSeconds (0.1f);
			GlobalInventory.Instance.LoadPrevouslyEquippedWeapons ();
			yield return new WaitForSeconds (0.05f);
			Spaceship.Instance.Load ();
			yield return new WaitForSeconds (0.05f);

			setLoadingStatus ("ready", "ffffff");
			yield return new WaitForSeconds (0.1f);
			StartupBorders borders = StartupBorders.Instance;
			if (borders != null) {
				borders.animateHeightTo (0, true);
			}
			yield return new WaitForSeconds (0.5f);
			splashImage.gameObject.SetActive (true);
			logoHCObject.SetActive (false);
			StartupBorders.Instance.animateHeightTo (280, false);
			yield return new WaitForSeconds (0.5f);
			loadingBar.fillAmount = 0f;
			// Clears the bar for the scene-load phase that follows.
			firstProgress = targetProgress;



			// Start can run more than once after an abort; the scene load, the loader animation
			// (which no abort stops) and the analytics object are begun only on the first run.
			if (sceneLoading == null) {
				setLoadingStatus ("loading alvoro", "ffffff");
				sceneLoading = SceneManager.LoadSceneAsync ("alvoro");
				sceneLoading.allowSceneActivation = false;
				startLoadingTime = DateTime.Now;
				StartCoroutine (AnimateLoader ());
				addAnalytics ();
			}

			// Started on every pass, including reruns after an abort, so loading resumes polling
			// the same scene operation.
			StartCoroutine (Check ());
		}

		private void addAnalytics ()
		{
			// Kept across scene loads so the analytics object outlives this boot scene.
			GameObject go = GameObject.Instantiate (AnalyticsPrefab) as GameObject;
			go.transform.SetAsLastSibling ();
			DontDestroyOnLoad (go);
		}

		private IEnumerator lastPreparations ()
		{
			// Cleared here so an abort from an earlier pass does not end this one.
			abortLoading = false;
			yield return new WaitForSeconds (0.05f);
			setLoadingStatus ("starting integration", "EDFFC0");

			if (SingletonMonoBehaviour<Integration>.Instance != null) {
				SingletonMonoBehaviour<Integration>.Instance.Clear ();

				// The callbacks are replaced on every pass, so only the current pass's handlers
				// run.
				SingletonMonoBehaviour<Integration>.Instance.OnSuccessfulConnection = () => {
					setLoadingStatus ("connected", "EDFFC0");

					CloudSaver.Instance.Init ();
					AchievManager.Instance.Init ();
				};

				SingletonMonoBehaviour<Integration>.Instance.OnUnsuccessfulConnection = () => {
					abortLoading = true;
					// Restarts the whole boot sequence; since sceneLoading already exists, Start
					// skips the scene load and starts a new Check.
					StartCoroutine (Start ());
				};

				// Without internet the integration is never started, and WaitForLatestPreparations
				// returns at once.
				if (InternetChecker.InternetIsON) {
					SingletonMonoBehaviour<Integration>.Instance.Init (false);
				}

			}

			addMoreTotalTime ();
			// Initialize Integration, wait for its end, load cloud progress

			yield return StartCoroutine (WaitForLatestPreparations ());
			// Wait initialization and data load
			if (abortLoading) {
				yield break;
			}

			// Setup iAPs
			if (InternetChecker.InternetIsON) {
				ShopHandler.Instance.SetupPurchaseCallbacks ();
			}
			yield return new WaitForSeconds (0.05f);

			// Посели все ключ-карты, которые идут до игры (в случае тех, кто начал играть до введения ключ-карт)
			restoreMapCards ();

			// Moves the bar forward by the scene-load formula before the final quest load;
			// addProgress(true) at the end fills it to 1.
			addProgress (false);
			yield return new WaitForSeconds (0.1f);

			if (CloudSaver.cloudSaveAvailableOnStart && CloudSaver.cloudSnapshotSuccessfullyLoaded) {
				Debug.Log ("LOADER: Cloud Loaded. Credits " + Credits.Instance.Value);
				setLoadingStatus ("cloud LOADed", "7CFF00");
			}

			Quests.Instance.Load ();

			yield return new WaitForSeconds (0.05f);
			// Counts each completed boot; the first-start event is logged only when the count
			// becomes 1.
			PlayerProfile.LaunchCount++;
			
			if (PlayerProfile.LaunchCount == 1) {
				AnalyticsWrapper.Instance.LogEvent ("App_First_Start", null, true, true);
			}

			PlayerPrefs.Save ();

		

			addProgress (true);
		}
			
		private void OnDestroy ()
		{
		
		}
		#endregion

		// Показываем всё, что было отображено на прелоадер-сцене
		private void setLoadingStatus (string text, string colorHex)
		{
			// Appends only while the status text object is active; Start turns that object off
			// before its first call.
			if (!loadingStatus.gameObject.activeSelf) {
				return;
			}
			// Each entry goes on its own line as a rich-text color tag, with "ff" added as the
			// alpha, so "EDFFC0" becomes "#EDFFC0ff".
			loadingStatus.text += "\n<color=#" + colorHex + "ff>" + text + "</color>";
		}



		/// <summary>
		/// Waits in stages: connection attempt, cloud availability, cloud integration status, then
		/// cloud data. It leaves early when offline, aborted, not connected, or refused by the
		/// user, and leaves a short pause between stages.
		/// </summary>
		private IEnumerator WaitForLatestPreparations ()
		{
			yield return new WaitForSeconds (0.15f);

			// Дожидаемся ответа инета, если инет активен
			if (!InternetChecker.InternetIsON) {
				yield break;
			}
			if (abortLoading) {
				yield break;
			}

			// Проверяем доступность сетей
			yield return StartCoroutine (WaitForConnectionAttempted ());
			if (abortLoading) {
				yield break;
			}

			yield return new WaitForSeconds (0.2f);

			// Если сети не доступны, дожидаемся доступности iCloud
			if (!Integration.IsConnected || Integration.userRefused) {
				yield break;
			}
			yield return StartCoroutine (WaitForCloudAvailability ());

			yield return new WaitForSeconds (0.2f);

			// Если iCloud не доступен, обо всём забиваем, валим на следующую сцену без просадок времени
			if (Integration.userRefused) {
				yield break;
			}
			yield return StartCoroutine (WaitForCloudIntegrationStatus ());

			yield return new WaitForSeconds (0.2f);

			// Дожидаемся загрузки информации из облака
			if (Integration.cloudEnabled) {
				yield return StartCoroutine (WaitForCloudLoad ());
			}

			yield return new WaitForSeconds (0.2f);
			
		}

		// Если сьело много времени на загрузку-регистрацию, учитываем это время в статистике
		private void addMoreTotalTime ()
		{
			// Each call adds 0.004 to the bonus that the bar formula adds to the scene progress.
			additLoadingBonus += 0.004f;
		}

		// Коректируем анимацию загрузчика
		private void addProgress (bool last = false)
		{
			// к более раннему прогрессу добавляем бонус (сью/облако)
			additLoadingBonus += 0.004f;

			if (last) {
				progress = 1f;
				return;
			}

			// если последние операции отработали быстрее, чем загрузка сцены, то меняем прогресс согласно мнимому временному "провалу" (вермя работы доп опреаций)
			progress = (sceneLoading.progress + additLoadingBonus) / divisor;
		}

		/// <summary>
		/// Returns at once if connected, and otherwise polls every 1.5 s until a connection attempt
		/// has been made. Once an attempt has been made without success it returns, and the
		/// IsConnected check in the caller decides what comes next.
		/// </summary>
		private IEnumerator WaitForConnectionAttempted ()
		{
			setLoadingStatus ("Waiting connection", "FF8323");
			if (Integration.IsConnected) {
				Debug.Log ("Connected to services");
				yield break;
			}

			// Each retry starts a nested copy of this coroutine, which the caller's yield waits on
			// through the whole chain.
			if (!Integration.connectionAttempted) {
				if (abortLoading) {
					yield break;
				}
				increaseProgress ();
				Debug.Log ("waiting for connection attempt");
				yield return new WaitForSeconds (1.5f);
				yield return StartCoroutine (WaitForConnectionAttempted ());
			} 
		}

		// Ждём доступности облака
		private IEnumerator WaitForCloudAvailability ()
		{
			setLoadingStatus (Time.time + " " + "Waiting cloud availability", "58E6FF");
			// Polls every second until the cloud save availability check has finished or the user
			// has refused.
			if (!CloudSaver.checkedCloudSavesAvailability && !Integration.userRefused) {
				increaseProgress ();
				Debug.Log ("waiting for cloud availability\n" +
				"Integration.IsConnected = " + Integration.IsConnected + "\n" +
				"CloudSaver.checkedCloudSavesAvailability = " + CloudSaver.checkedCloudSavesAvailability + "\n" +
				"Integration.userRefused = " + Integration.userRefused
				);

				yield return new WaitForSeconds (1.0f);
				yield return StartCoroutine (WaitForCloudAvailability ());
			} 
		}

		// Дожидаемся статуса интеграции с облаком
		private IEnumerator WaitForCloudIntegrationStatus ()
		{
			setLoadingStatus (Time.time + " " + "Waiting cloud integration status " + PlayerProfile.accountName, "EEFF58");
			if (Integration.cloudIntegrationStatus != Integration.CloudIntegrationStatus.unknown) {
				Debug.Log ("Integration status changed " + Integration.cloudIntegrationStatus);

				// A new player whose progress must be cleared has the local progress keys,
				// achievements, ship data and cloud saves erased, then the boot restarts through
				// Start with abortLoading set.
				if (Integration.cloudIntegrationStatus == Integration.CloudIntegrationStatus.newPlayerClearProgress) {
					DSPopup.CreateSystem ("Restart", "Clearing local progress and restarting\n!!!!!!!!!!!!!!!", false);
					PlayerPrefs.DeleteKey ("PlayerProgressManager.CurrentRaidId");
					PlayerPrefs.DeleteKey ("CloudTimeStamp");
					PlayerPrefs.DeleteKey ("CloudProgress");
					PlayerPrefs.DeleteKey ("GlobalInventory.data4");
					PlayerPrefs.DeleteKey ("Mercenaries.data");
					AchievManager.Instance.Clear (false);
					Spaceship.Instance.Clear ();
					CloudSaver.Instance.DeleteAll ();
					PlayerProfile.SetCurrentPlayer ();
					yield return new WaitForSeconds (0.3f);
					abortLoading = true;
					StartCoroutine (Start ());
					yield break;
				}
					
				// After this, the cloud snapshot is loaded only when cloud saves were available at
				// start.
				switch (Integration.cloudIntegrationStatus) 
				{
				case Integration.CloudIntegrationStatus.continueWithoutSaving:
					DSPopup.CreateSystem (Integration.cloudIntegrationStatus.ToString (), "Continue without cloud saves.\nLocal progress belongs to:\n\n" + PlayerProfile.accountName, true);
					break;
				case Integration.CloudIntegrationStatus.newPlayerClaimProgress:
					PlayerProfile.SetCurrentPlayer ();
					break;
				case Integration.CloudIntegrationStatus.newPlayerClearProgress:
					AchievManager.Instance.Clear (false);
					PlayerProfile.SetCurrentPlayer ();
					break;
				case Integration.CloudIntegrationStatus.samePlayer:
					break;
				}

				if (CloudSaver.cloudSaveAvailableOnStart) {
					CloudSaver.Instance.Load (false);
				}
			} else {
				// Polls every 0.45 s while the status is still unknown.
				yield return new WaitForSeconds (0.45f);
				yield return StartCoroutine (WaitForCloudIntegrationStatus ());
			}
		}

		// Дожидаемся загрузки данных из облака
		private IEnumerator WaitForCloudLoad ()
		{
			setLoadingStatus ("cloud LOADing", "FBFFD3");
			// While a cloud load is running it polls every 0.25 s. It stops when the first cloud
			// result has arrived after the availability check, or when cloud saves or cloud
			// integration are off; && binds before ||, so those are three separate exit
			// conditions.
			if (CloudSaver.Instance.loadingRightNow) {
				yield return new WaitForSeconds (0.25f);
				yield return StartCoroutine (WaitForCloudLoad ());
			} else if (CloudSaver.checkedCloudSavesAvailability && CloudSaver.firstCloudResultLoaded || !CloudSaver.cloudSaveAvailableOnStart || !Integration.cloudEnabled) {
				Debug.Log ("Cloud loaded. or no saves yet. Continuing");
			} else {
				Debug.Log ("waiting for cloud result");
				increaseProgress ();
				yield return new WaitForSeconds (0.25f);
				yield return StartCoroutine (WaitForCloudLoad ());
			}
		}

		// Анимация загрузчика в зависимости от прогресса загрузки сцены
		private IEnumerator AnimateLoader ()
		{
			// Reschedules itself about every 0.02 to 0.10 s until StopAllCoroutines in Check ends
			// it.
			yield return new WaitForSeconds (0.05f + UnityEngine.Random.Range (-0.03f, 0.05f));
			if ((DateTime.Now - startLoadingTime).TotalSeconds >= 1) {
				startLoadingTime = DateTime.Now;
				additLoadingBonus += 0.004f;
			}
			// With no bonus, the full 0.9 of a held scene load gives only about 0.82, so the bar
			// cannot fill until addProgress(true).
			progress = (sceneLoading.progress + additLoadingBonus) / divisor;
			StartCoroutine (AnimateLoader ());

	
		}

		// Проверяем, готова ли сцена к переходу
		private IEnumerator Check ()
		{
			// Polls about every 0.17 to 0.25 s, adding 0.004 to the bonus on each poll.
			yield return new WaitForSeconds (0.2f + UnityEngine.Random.Range (-0.03f, 0.05f));
			additLoadingBonus += 0.004f;

			// По окончанию загрузки сцены, переходим к доп операциям
			if (sceneLoading != null) {
				// With allowSceneActivation false, Unity holds an async load at 0.9, so 0.9 means
				// the scene is loaded and waiting to activate.
				if (sceneLoading.progress >= 0.9f) {
				

					yield return StartCoroutine (lastPreparations ());
					if (abortLoading) {
						yield break;
					}
					loadingBar.DOFillAmount(1f, 0.01f).SetEase(Ease.InOutSine);
					yield return new WaitForSeconds(0.1f);
					StartupBorders.Instance.animateHeightTo (0,true);
					Debug.Log ("LOADED");
					yield return new WaitForSeconds(0.5f);

					DOTween.KillAll (true);
					// Kills every tween and stops every coroutine on this object, including
					// AnimateLoader and any leftover polling chains, before the intro starts its
					// own tweens.
					this.StopAllCoroutines ();

					startIntro ();
					yield break;
				} else {
					progress = (sceneLoading.progress + additLoadingBonus) / divisor;
				}
			}
		
			StartCoroutine (Check ());
		}

		//Skip intro
		private void Update ()
		{
			// Left mouse button, which Unity also reports for a first touch on mobile by default.
			if (Input.GetMouseButtonDown (0) && introInProgress) {
				skipIntro ();
			}
		}

		public void startIntro ()
		{
			introInProgress = true;

			introTransform.gameObject.SetActive (true);

			DOVirtual.DelayedCall (0.4f, () => {
				StartupBorders.Instance.animateHeightTo (240,false);
				splashImage.gameObject.SetActive(false);
			});
			audioSource.volume = PlayerPrefs.GetFloat ("SoundManager.MusicVolume", 1);
			// Targeting the game object lets skipIntro's DOTween.Kill(gameObject) cancel this 27 s
			// timer, so introFinished runs only once.
			DOVirtual.DelayedCall (27, () => {
				introFinished ();
			}).SetTarget (gameObject);

		}

		public void skipIntro ()
		{
			Debug.Log ("Skip Intr0");
			DOTween.Kill (gameObject, false);

			introFinished (true);
		}

		public void introFinished (bool fast = false)
		{
			introInProgress = false;
			// A skip uses 0.6 s instead of 2 s: the fade and music fade run that long, the intro
			// is destroyed at 1.6 s and the scene activates at 1.7 s (3 s and 3.1 s for a normal
			// end).
			float time = fast ? 0.6f : 2f;
			introTransform.GetComponent<Animator> ().StopPlayback ();
			fade.DOFade (1f, time);
			audioSource.DOFade (0, time + 0.4f);
			DOVirtual.DelayedCall (time + 1f, () => {
				Destroy (introTransform.gameObject);
			});
			DOVirtual.DelayedCall (time + 1.1f, () => {
				// Releases the async load held at 0.9, so the "alvoro" scene replaces this one.
				sceneLoading.allowSceneActivation = true;
			});
			DSPopup.CreateSystem ("Last loading status", loadingStatus.text 
			+ "\n raid id = " + PlayerProgressManager.Instance.CurrentRaidId + "\n integration status  = " + Integration.cloudIntegrationStatus, false);
			Debug.Log ("Last loading status " + loadingStatus.text);
		}

		/// <summary>
		/// Grants the map cards earned before the player's current raid and sets the skull id to
		/// the first raid of the current group of three. Raid 1 only sets skull id 1, and raids
		/// below 1 change nothing.
		/// </summary>
		private void restoreMapCards ()
		{
			// Для новичков ничего не делаем
			int playerRaidId = PlayerProgressManager.Instance.CurrentRaidId;
			if (playerRaidId == 1) {
				PlayerProgressManager.Instance.CurrentScullId = 1;
				return;
			}
			if (playerRaidId > 1) {
				// Выдача карт для уже начавших игру 
				int nodNum = (playerRaidId - 1) / 3 * 3 + 4;

				if (playerRaidId > MapCards.lastNod) {

					// Players past the last map node get every mercenary, monster, location and
					// weapon unlocked once, guarded by the "UnlockedAll" flag.
					if (PlayerPrefs.GetInt ("UnlockedAll", 0) == 0) {
						PlayerPrefs.SetInt ("UnlockedAll", 1);
						Debug.Log ("<color=white>Рейд игрока " + playerRaidId + " выше "+MapCards.lastNod+"</color> Разблокируем все");
						Mercenaries.Instance.UnlockAll ();
						Monsters.Instance.UnlockAll ();
						Locations.Instance.UnlockAll ();
						GlobalInventory.Instance.UnlockAllWeapons (true);
					}
				} else {
					// A skull id of -1 grants cards from raid 1; otherwise it grants from the
					// stored skull id, or from 1 on the first launch after the 1.2.29 update, up
					// to the raid before the current one.
					if (PlayerProgressManager.Instance.CurrentScullId == -1) {
						LoadMapCardsFull (1, nodNum - 3);
					} else {
						LoadMapCardsFull (
							(PlayerProfile.firstLaunchAfterUpdate10229) ? 1 : PlayerProgressManager.Instance.CurrentScullId, 
							PlayerProgressManager.Instance.CurrentRaidId - 1);
					}
				}

				PlayerProgressManager.Instance.CurrentScullId = nodNum - 3;
				// Saves the inventory and mercenaries at once, so the granted rewards persist even
				// if the boot later aborts.
				GlobalInventory.Instance.SaveWeapon ();
				GlobalInventory.Instance.SaveMercsData ();
				Mercenaries.Instance.Save ();
			}
		}

		private IEnumerator loadNewConfigs ()
		{
			// Weapons are initialized before the mercenary configs are loaded and parsed; the
			// map-card code later looks weapons up in WeaponsNew.
			WeaponsNew.Instance.Init ();
			yield return new WaitForSeconds (0.1f);
			ConfigLoaderNew.Instance.loadMercs ();
			yield return new WaitForSeconds (0.1f);

			Mercenaries.Instance.Init (false);
			Mercenaries.Instance.ParseAll ();
		}


		private float progress {
			set {
				// A bar that has reached 1 stays there even if later calls give lower values.
				if (_progress >= 1) {
					return;
				}

				// Each step is capped at 0.2 above the current value: from 0.3, a value of 0.7
				// becomes 0.5. Lower values are not clamped.
				if (value > _progress + 0.2f) {
					value = _progress + 0.2f;
				}
				_progress = value;
				// Killing the running fill tween first stops overlapping tweens from fighting over
				// fillAmount.
				DOTween.Kill(loadingBar.gameObject, false);
				loadingBar.DOFillAmount (value, 0.2f).SetEase(Ease.InOutQuad).SetTarget(loadingBar.gameObject);
			}
		}

		private void increaseProgress ()
		{
			additLoadingBonus += 0.004f;
		}

		// Выдает карты за рейды с fromId по toId если их добавили
		public static void LoadMapCardsFull (int fromId, int toId, bool allCards = false)
		{
			// The range is end-exclusive, and an empty or inverted range grants nothing; a start
			// below 1 is raised to 1.
			if (fromId >= toId) {
				return;
			}
			if (fromId < 1) {
				fromId = 1;
			}
			Debug.Log ("<color=white>Выдача ключевых карт с </color>" + fromId + " по " + toId);
			// Only every third raid holds cards: (1, 7) visits raids 1 and 4, and each raid's
			// cards are taken from last to first.
			for (int i = fromId; i < toId; i += 3) {
				for (int j = MapCards.GetCardsCnt (i) - 1; j >= 0; j--) {
					LoadMapCardFull (i, j, allCards);
				}
			}
		}

		/// <summary>
		/// Unlocks the location, monster, weapon or mercenary named by one card, and with allCards
		/// also grants ammo items and credits. A type string that is not a valid enum name makes
		/// Enum.Parse throw, and an id or type missing from its store makes First throw
		/// InvalidOperationException.
		/// </summary>
		public static void LoadMapCardFull (int level, int nom, bool allCards)
		{
			MapCardInfo cardInfo = MapCards.Instance.GetMapCard (level, nom);
			if (cardInfo == null) {
				return;
			}

			if (cardInfo.Id == MapCardType.any) {
				return;
			}

			if (cardInfo.Id == MapCardType.location) {
				int locId = Convert.ToInt32 (cardInfo.Type);
				Location location = Locations.Instance.GetAll ().First (l => l.Id == locId);
				Locations.Instance.Unlock (location.Id);
			}

			if (cardInfo.Id == MapCardType.monster) {
				Monster.MnType monsterType = (Monster.MnType)Enum.Parse (typeof(Monster.MnType), cardInfo.Type);
				Monster monster = Monsters.Instance.GetAll ().First (m => m.Type == monsterType);
				Monsters.Instance.Unlock (monster.Type);
			}

			// Ammo and credits stack on each call, so they are granted only when allCards is set,
			// while unlocks can repeat without adding anything.
			if (allCards) {
				if (cardInfo.Id == MapCardType.item) {
					IngameItem.ItType itemType = (IngameItem.ItType)Enum.Parse (typeof(IngameItem.ItType), cardInfo.Type);
					IngameItem item = Items.Instance.GetAll ().First (i => i.Type == itemType);
					if (IngameItem.GetItemKind (item.Type) == IngameItem.ItKind.Ammo) {
						GlobalInventory.Instance.AddAmmo (item.GetAmmoType (), Items.Instance.GetAmmoValue (item.Type));
					}
				}

				if (cardInfo.Id == MapCardType.credits) {
					int credits = Convert.ToInt32 (cardInfo.Type);
					Credits.Instance.Value += credits;
				}
			}

			if (cardInfo.Id == MapCardType.weapon) {
				UnlockWeaponByString (cardInfo.Type);
			}

			if (cardInfo.Id == MapCardType.mercenarie) {
				Mercenarie.MercType mercType = (Mercenarie.MercType)Enum.Parse (typeof(Mercenarie.MercType), cardInfo.Type);
				Mercenaries.Instance.Unlock (mercType, false);
			}
		}

		private static void UnlockWeaponByString (string stype)
		{
			Weapon.WpType weaponType = (Weapon.WpType)Enum.Parse (typeof(Weapon.WpType), stype);
			Weapon weapon = WeaponsNew.Instance.GetAll ().First (w => w.Type == weaponType);
			// The weapon is added only if not already owned, but unless it has endless ammo a full
			// ammo capacity is added on every call.
			if (!GlobalInventory.Instance.haveWeapon (weapon.Type)) {
				GlobalInventory.Instance.AddWeapon (weapon.Type, false, 1);
			}
			if (!weapon.EndlessAmmo) {
				GlobalInventory.Instance.AddAmmo (weapon.AmmoType, weapon.AmmoCapacity);
			}
		}

		// Выдает карты за рейды с fromId по toId если их добавили
		public static void CheckConsistencyShort ()
		{
			Debug.Log ("<color=yellow>CheckConsistencyShort</color>");
			// Uses the same every-third-raid walk as LoadMapCardsFull, from raid 1 up to the raid
			// before the current one; raid 2 or lower visits nothing.
			int toId = PlayerProgressManager.Instance.CurrentRaidId - 1;
			for (int i = 1; i < toId; i += 3) {
				for (int j = MapCards.GetCardsCnt (i) - 1; j >= 0; j--) {
					LoadMapCardShort (i, j);
				}
			}

		}

		/// <summary>
		/// Repeats only the unlocks of LoadMapCardFull for locations, mercenaries and weapons, so
		/// it never grants monsters, ammo items or credits.
		/// </summary>
		public static void LoadMapCardShort (int level, int nom)
		{
			MapCardInfo cardInfo = MapCards.Instance.GetMapCard (level, nom);
			if (cardInfo == null) {
				return;
			}

			if (cardInfo.Id == MapCardType.any) {
				return;
			}

			if (cardInfo.Id == MapCardType.location) {
				int locId = Convert.ToInt32 (cardInfo.Type);
				Location location = Locations.Instance.GetAll ().First (l => l.Id == locId);
				Locations.Instance.Unlock (location.Id);
				return;
			}

			if (cardInfo.Id == MapCardType.mercenarie) {
				Mercenarie.MercType mercType = (Mercenarie.MercType)Enum.Parse (typeof(Mercenarie.MercType), cardInfo.Type);
				Mercenaries.Instance.Unlock (mercType, false);
			}

			if (cardInfo.Id == MapCardType.weapon) {
				UnlockWeaponByString (cardInfo.Type);
				return;
			}
		}

		/// <summary>
		/// Each update block runs once per install: its PlayerPrefs flag is set to 1 on the first
		/// launch that sees it missing. The static flags it sets on PlayerProfile stay true only
		/// for that launch.
		/// </summary>
		private void checkVersions ()
		{
            if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.1.30", 0) == 0) {
                Debug.Log("<color=white>Первый запуск после апдейта 1.1.30</color>");
                PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.1.30", 1);
                // When mercenary perk levels are present, the player is marked as an
                // initial-version user, mercenaries are saved again and the "RaidMenu.data2" key
                // is deleted.
                if (Mercenaries.fullPerkLevelsCount > 0) {
                    PlayerPrefs.SetInt("InitialVersionUser", 1);
                    Mercenaries.Instance.Save();
                    PlayerPrefs.DeleteKey("RaidMenu.data2");
                }
            }

            if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.1.40", 0) == 0) {
                Debug.Log("<color=white>Первый запуск после апдейта 1.1.40</color>");
                PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.1.40", 1);
                PlayerProfile.firstLaunchAfterUpdate10140 = true;

            }

            if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.2.29", 0) == 0) {
                Debug.Log("<color=white>Первый запуск после апдейта 1.2.29</color>");
                PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.2.29", 1);
                PlayerProfile.firstLaunchAfterUpdate10229 = true;

            }

            if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.2.50", 0) == 0) {
                Debug.Log("<color=white>Первый запуск после апдейта 1.2.50</color>");
                PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.2.50", 1);
                PlayerProfile.firstLaunchAfterUpdate10250 = true;

            }
        }


    }
}
