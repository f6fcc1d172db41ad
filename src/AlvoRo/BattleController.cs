/*
 * Runs one fight by sitting between a Battle model and a BattleViewer. The constructor builds the
 * model from the raid data. Init binds the viewer, subscribes to model, viewer and weapon-panel
 * events, and only then starts the model with the starting monsters, so any event raised during
 * start reaches a handler. Viewer input goes to the model, and model events drive viewer
 * reactions, sounds and tutorials that show once. When the model ends the battle, the handlers are
 * removed before OnBattleEnded is raised.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using AlvoRo;

namespace AlvoRo
{
	public class BattleController
	{
		RaidData raidData;
		Battle model;
		BattleViewer viewer;
		List<Monster.MnType> monsters;

		public event Action OnBattleEnded = delegate {};
		public event Action PlayerDied = delegate {};
		public BattleController(RaidData data,List<Monster.MnType> startMonsters)
		{
			raidData=data;
			monsters=startMonsters;

			model=new Battle();
			model.Init(data);
		}

		public void Init(BattleViewer viewer)
		{
			this.viewer=viewer;
			this.viewer.Init(model,raidData);
			this.viewer.weaponPanel.Init(raidData);

			Subscribe();
			model.Start(monsters);
		}

		/// <summary>
		/// Removes every handler that Subscribe added and resets the viewer and weapon panel, so a
		/// later Init on the same viewer does not register handlers twice.
		/// </summary>
		public void PrepareForNextUse()
		{
			Unsubscribe();
			viewer.PrepareForNextUse();
			viewer.weaponPanel.PrepareForNextUse();
		}
		#region subscription
		void BattleEnded()
		{
			// Cleanup runs first, so OnBattleEnded listeners get a viewer that is already reset.
			PrepareForNextUse();
			OnBattleEnded();
		}

		void Subscribe()
		{
			model.OnBattleEnded+=BattleEnded;
			model.OnSkillCooldownUpdated+=OnSkillCooldownUpdated;
			model.OnPlayerDied+=OnPlayerDied;
			
			viewer.OnPanelPressed+=OnPanelPressed;
			viewer.OnPlayerPerkUsed+=OnPlayerPerkUsed;

			viewer.weaponPanel.OnWeaponChanged+=OnWeaponChanged;
			viewer.weaponPanel.OnTryToReload+=OnTryToReload;
			viewer.weaponPanel.OnReloadVideoAdsViewed+=OnReloadVideoAdsViewed;
		}

		void Unsubscribe()
		{
			model.OnBattleEnded-=BattleEnded;
			model.OnSkillCooldownUpdated-=OnSkillCooldownUpdated;
			model.OnPlayerDied-=OnPlayerDied;

			viewer.OnPanelPressed-=OnPanelPressed;
			viewer.OnPlayerPerkUsed-=OnPlayerPerkUsed;

			viewer.weaponPanel.OnWeaponChanged-=OnWeaponChanged;
			viewer.weaponPanel.OnTryToReload-=OnTryToReload;
			viewer.weaponPanel.OnReloadVideoAdsViewed-=OnReloadVideoAdsViewed;
		}

		void OnPanelPressed(int panelId)
		{
			model.ActionOnPanel(panelId);
			CheckSwapWeaponTutorial();
		}

		void OnPlayerPerkUsed()
		{
			// A perk press counts for the quest and plays the perk sound only when the model says
			// the perk is ready. Otherwise only the empty-attack sound plays.
			if(model.CanUsePerk())
			{
				Singleton<Quests>.Instance.RegisterEvent(Quest.QtType.UseSpecialPerk,1);
				model.TryUsedPerk();
				SingletonMonoBehaviour<SoundManager>.Instance.ActivePerk();
				return;
			}
			SingletonMonoBehaviour<SoundManager>.Instance.EmptyAttack();
		}

		void OnPlayerDied()
		{
			UnityEngine.Debug.Log("Player Died");
			UnityEngine.Debug.Log("CanShowSecondLifeMenu = "+viewer.CanShowSecondLifeMenu().ToString());
			// If a second life can be offered, the death is not reported yet. PlayerDied is raised
			// only when the menu cannot be shown.
			if(viewer.CanShowSecondLifeMenu())
			{
				viewer.ShowSecondLifeMenu();
			}
			else
			{
				viewer.PlayerDied();
				PlayerDied();
			}
		}

		void OnSkillCooldownUpdated()
		{
			if(!raidData.CurrentAvatar.IsAlive)
				return;
			// The stored value stays 0 until the tutorial has been shown once. Setting it to 1
			// makes every later call skip it, including in later sessions, because PlayerPrefs
			// persists.
			bool isNotPassed=PlayerPrefs.GetInt("TutorialUltra.passed",0)==0;
			if(model.CanUsePerk()&&isNotPassed)
			{
				viewer.ShowTutorialUltra();
				PlayerPrefs.SetInt("TutorialUltra.passed",1);
			}
		}

		void CheckSwapWeaponTutorial()
		{
			if(!raidData.CurrentAvatar.IsAlive)
				return;
			
			bool isNotPassed=PlayerPrefs.GetInt("TutorialSwapWeapon.passed",0)==0;
			if(raidData.CurrentAvatar.IsMissingAmmo()
				&&isNotPassed)
			{
				viewer.ShowTutorialSwapWeapon();
				PlayerPrefs.SetInt("TutorialSwapWeapon.passed",1);
			}
		}

		#region WeaponPanel
		void OnWeaponChanged(Weapon wp)
		{
			raidData.CurrentAvatar.ChangeWeapon(wp);
			model.UpdateWhiteBars();
		}
		void OnTryToReload(){
			if(model.ReloadWeapon()){
				SingletonMonoBehaviour<SoundManager>.Instance.ReloadWeapon();
			}
		}
		void OnReloadVideoAdsViewed(){
			// The ad use is recorded on the raid data before the model tries the reload.
			raidData.UseVideoAdsForReload();
			if(model.AdsReloadWeapon()){
				SingletonMonoBehaviour<SoundManager>.Instance.ReloadWeapon();
			}
		}
		#endregion
		#endregion
	}
}
