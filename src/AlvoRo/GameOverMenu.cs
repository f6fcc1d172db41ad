/*
 * Game-over screen. Start picks the title sprite for the current language, plays the game-over
 * sound, reports LevelEndEvent with false to analytics and runs the show sequence. Continue or the
 * Android back key runs the hide sequence, which ends the session, counts the raid for ads and
 * returns to the main menu.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AlvoRo.Analytics;

namespace AlvoRo
{
	public class GameOverMenu : CommonEndRaidMenu
	{
		[SerializeField]
		private Button continueButton;
		[SerializeField]
		private GameObject content;
		[SerializeField]
		private RaidStatsGroup raidStatsGroup;
		[SerializeField]
		private Sprite nextLevelSprite;
		[SerializeField]
		private Sprite startMenuSprite;
		[SerializeField]
		private Image title;
		[SerializeField]
		private SpriteHolder titleSpHolder;

		private AdsManager adsManager;
		private RaidData raidData;
		
		private void Start () {
			title.sprite = titleSpHolder.GetSprite("gameover_" + Singleton<LocalizationManager>.Instance.CurrentLang.ToString().ToLower());
			title.SetNativeSize();
			raidData = GameManager.Instance.GetRaidData();
			adsManager = blackboard.GetObject<AdsManager>();
			continueButton.onClick.AddListener(OnContinueButtonClicked);
			SingletonMonoBehaviour<SoundManager>.Instance.GameOver();
			StartCoroutine(ProcessShowMenu());
			
			SingletonMonoBehaviour<AnalyticsManager>.Instance.LevelEndEvent(false, raidData);
		}

		private void back() {
			StartCoroutine(ProcessHideMenu());
			AndroidInputManager.removeEvent(back);
		}

		protected override void OnEnable() {
			base.OnEnable();

			AndroidInputManager.addEvent(back);
		}

		protected override void OnDisable() {
			base.OnDisable();

			AndroidInputManager.removeEvent(back);
		}

		private void OnContinueButtonClicked() {
			if( ! IsAnimationActive) {
				StartCoroutine(ProcessHideMenu());
				// As in back: a back press during this hide would start a second one.
				AndroidInputManager.removeEvent(back);
			}
		}

		/// <summary>
		/// The fade covers the screen while the content and stats are set up. The title then scales
		/// from 0 to 1 over 0.25 s. IsAnimationActive is cleared before the stat panels play, so
		/// continue works during them, and the button itself appears one second later.
		/// </summary>
		private IEnumerator ProcessShowMenu() {
			IsAnimationActive = true;
			HideContinueButton();
			title.transform.localScale = new Vector3(0, 0, 1);
			
			
			yield return ProcessShowFade(startMenuSprite);
			
			content.gameObject.SetActive(true);
			raidStatsGroup.Init();
			
			
			yield return ProcessHideFade();
			
			title.transform.localScale = new Vector3(0, 0, 1);
			Tweener titleTweener = title.transform.DOScale(new Vector3(1, 1, 1), 0.25f).SetTarget(this.gameObject);
			yield return titleTweener.WaitForCompletion();
			StartCoroutine(ShowOkButton());
			IsAnimationActive = false;
			yield return StartCoroutine(raidStatsGroup.ShowPanels(raidData));
		}

		private IEnumerator ShowOkButton() {
			yield return new WaitForSeconds(1.0f);
			StartCoroutine(ProcessShowContinueButton());
		}

		/// <summary>
		/// The fade to nextLevelSprite comes first, so the session ends and the menus swap behind
		/// it.
		/// </summary>
		private IEnumerator ProcessHideMenu() {
			IsAnimationActive = true;
			
			yield return ProcessShowFade(nextLevelSprite);
			
			GameManager.Instance.EndSession();
			adsManager.IncreaseRaidCount();
			menuManager.CloseMenu<GameOverMenu>();
			menuManager.OpenMenu<MainMenu>();
	        IsAnimationActive = false;
        }
	}
}
