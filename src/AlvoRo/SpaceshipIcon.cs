/*
 * Reflects the Spaceship singleton's state on a menu icon and opens SpaceshipMenu from it. Start
 * subscribes to the ship's events and the global update tick, and OnDestroy removes the same
 * handlers. Init must supply the menu manager before any button is clicked. Events raised before
 * Start are missed, so Start replays the current exploring or reward state and the level sprite by
 * calling the handlers directly. While exploring, every update tick rewrites the countdown to the
 * finish time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	using SpaceshipState = Spaceship.SpaceshipState;

	public class SpaceshipIcon : MonoBehaviour
	{
		[SerializeField] private Button spaceshipNormalButton;
		[SerializeField] private Button spaceshipTakeRewardButton;
		[SerializeField] private Text timer;
		[SerializeField] private GameObject bar;
		[SerializeField] private Image spaceship;

		[SerializeField] private SpriteHolder spaceshipSpHolder;

		private IMenuManager menuManager;

		public void Init(IMenuManager manager)
		{
			this.menuManager = manager;
		}


		private void Start()
		{
			this.bar.gameObject.SetActive(false);

			GameManager.Updated += OnUpdated;

			Singleton<Spaceship>.Instance.OnExplorationStarted += OnExplorationStarted;
			Singleton<Spaceship>.Instance.OnExplorationFinished += OnExplorationFinished;
            Singleton<Spaceship>.Instance.OnExplorationNeedTakeReward += OnExplorationNeedTakeReward;
			Singleton<Spaceship>.Instance.OnNextLevelGained += OnSpaceshipLevelGained;

            if (Singleton<Spaceship>.Instance.State == SpaceshipState.Exploring)
            {
                OnExplorationStarted();
            }

            if (Singleton<Spaceship>.Instance.State == SpaceshipState.NeedTakeReward)
            {
                OnExplorationNeedTakeReward();
            }


			this.spaceshipNormalButton.onClick.AddListener(this.OnNormalSpaceshipButtonClicked);
			this.spaceshipTakeRewardButton.onClick.AddListener(this.OnTakeRewardlSpaceshipButtonClicked);

			this.OnSpaceshipLevelGained();
		}

		void OnDestroy()
		{
			GameManager.Updated -= OnUpdated;

			Singleton<Spaceship>.Instance.OnNextLevelGained -= OnSpaceshipLevelGained;
			Singleton<Spaceship>.Instance.OnExplorationStarted -= OnExplorationStarted;
			Singleton<Spaceship>.Instance.OnExplorationFinished -= OnExplorationFinished;
            Singleton<Spaceship>.Instance.OnExplorationNeedTakeReward -= OnExplorationNeedTakeReward;
		}

		void OnExplorationStarted()
		{
			this.bar.gameObject.SetActive(true);
			// A dark tint of 26/255 per channel marks the ship as away; OnExplorationFinished
			// restores white.
			this.spaceship.color = new Color(26 / 255f, 26 / 255f, 26 / 255f);
		}

		void OnExplorationFinished()
		{
			this.spaceshipTakeRewardButton.gameObject.SetActive(false);
			this.spaceship.color = new Color(1, 1, 1);
		}

        void OnExplorationNeedTakeReward()
		{
			this.bar.gameObject.SetActive(false);
			this.spaceship.color = new Color(26 / 255f, 26 / 255f, 26 / 255f);
			this.spaceshipTakeRewardButton.gameObject.SetActive(true);
		}

		void OnSpaceshipLevelGained()
		{
			// The sprite key follows the current level number, so level 2 uses spaceship_level_2.
			this.spaceship.sprite = this.spaceshipSpHolder.GetSprite("spaceship_level_" + Singleton<Spaceship>.Instance.CurrentLevel);
		}

		private void OnNormalSpaceshipButtonClicked()
		{
			// Ignores clicks while the menu is already open, and opens it only when the ship is in
			// its normal state.
			if (this.menuManager.IsOpenedMenu<SpaceshipMenu>())
				return;
            
            if (Singleton<Spaceship>.Instance.State == SpaceshipState.Normal)
            {
    			SpaceshipMenu menu = (SpaceshipMenu)this.menuManager.OpenMenu<SpaceshipMenu>();
    			menu.NormalMode();
            }
		}

		private void OnTakeRewardlSpaceshipButtonClicked()
		{
			if (this.menuManager.IsOpenedMenu<SpaceshipMenu>())
				return;

			SpaceshipMenu menu = (SpaceshipMenu)this.menuManager.OpenMenu<SpaceshipMenu>();
			menu.TakeRewardMode();
		}

		private void OnUpdated()
		{
			if (Singleton<Spaceship>.Instance.State == SpaceshipState.Exploring)
			{
				TimeSpan difference = Singleton<Spaceship>.Instance.FinishExplorationTime - System.DateTime.Now;

				// Hours appear only when non-zero: 1 h 5 min 9 s shows 01:05:09, and 4 min 7 s
				// shows 04:07.
				this.timer.text = difference.Hours > 0
					? string.Format("{0:D2}:{1:D2}:{2:D2}", difference.Hours, difference.Minutes, difference.Seconds)
					: string.Format("{0:D2}:{1:D2}", difference.Minutes, difference.Seconds);
			}
		}
	}
}
