using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	/// <summary>
	/// The battle's weapon bar: the current weapon with its loaded and spare ammo, a tap to switch
	/// to the next usable weapon, a reload button, and once per raid a reload by rewarded video
	/// when no spare ammo is left. It only reports what the player asks for; BattleController does
	/// the switching and reloading.
	/// </summary>
	public class WeaponPanel : MonoBehaviour
	{
		public event Action<Weapon> OnWeaponChanged = (weapon) => { };
		public event Action OnTryToReload = () => { };
		public event Action OnReloadVideoAdsViewed = () => { };

		[SerializeField] private Button weaponButton;
		[SerializeField] private Image weaponIcon;
		[SerializeField] private SpriteHolder weaponSpHolder;
		[SerializeField] private Image ammoTypeIcon;
		[SerializeField] private SpriteHolder ammoTypeSpriteHolder;
		[SerializeField] private Text ammoCount;
		[SerializeField] private Image freezeIcon;
		[SerializeField] private Button reloadButton;
		[SerializeField] private Button videoReloadButton;

		private RaidData raidData;
		private AdsManager adsManager;
		private bool usedVideoAdsReload;
		private bool waitingForVideo;

		private void Start()
		{
			weaponButton.onClick.AddListener(OnWeaponButtonClicked);
			reloadButton.onClick.AddListener(OnReloadButtonClicked);
			videoReloadButton.onClick.AddListener(OnVideoReloadButtonClicked);
		}

		private void OnDestroy()
		{
			StopWaitingForVideo();
			DOTween.Kill(gameObject);
		}

		/// <summary>
		/// The once-per-raid video reload is offered only while it is unused.
		/// </summary>
		public void InitAds(AdsManager manager, bool usedVideoAdsReload)
		{
			adsManager = manager;
			this.usedVideoAdsReload = usedVideoAdsReload;
		}

		public void Init(RaidData data)
		{
			raidData = data;
			raidData.CurrentAvatar.OnAmmoSpend -= UpdateAmmo;
			raidData.CurrentAvatar.OnAmmoSpend += UpdateAmmo;
			UpdateWeapon();
		}

		/// <summary>
		/// The viewer is reused by the next battle: drop this one's avatar and any pending video.
		/// </summary>
		public void PrepareForNextUse()
		{
			if (raidData != null)
			{
				raidData.CurrentAvatar.OnAmmoSpend -= UpdateAmmo;
			}
			StopWaitingForVideo();
			DOTween.Kill(gameObject);
			raidData = null;
		}

		public void UpdateAmmo()
		{
			if (raidData == null)
			{
				return;
			}
			Weapon weapon = raidData.CurrentAvatar.CurrentWeapon;
			// Endless weapons (axes, the cyborg gun) show 999, as the arsenal button does.
			ammoCount.text = weapon.EndlessAmmo
				? "999"
				: raidData.CurrentAvatar.AmmoNow + "/" + Singleton<GlobalInventory>.Instance.GetAmmo(weapon.AmmoType);

			bool canReload = !weapon.EndlessAmmo && raidData.CurrentAvatar.AmmoNow < weapon.AmmoCapacity;
			bool hasSpareAmmo = raidData.CurrentAvatar.HasAmmoForReloadWeapon()
				&& raidData.CurrentAvatar.AmmoNow < Singleton<GlobalInventory>.Instance.GetAmmo(weapon.AmmoType);
			reloadButton.gameObject.SetActive(canReload && hasSpareAmmo);
			videoReloadButton.gameObject.SetActive(canReload && !hasSpareAmmo && CanShowVideoReload());
		}

		/// <summary>
		/// A monster's freeze locks the current weapon until the player switches.
		/// </summary>
		public void UpdateFreezeState()
		{
			if (raidData == null)
			{
				return;
			}
			bool freezed = raidData.IsFreezedCurrentWeapon();
			freezeIcon.gameObject.SetActive(freezed);
			if (freezed)
			{
				DOTween.Kill(gameObject);
				freezeIcon.transform.localScale = Vector3.one;
				freezeIcon.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0f), 0.3f).SetTarget(gameObject);
			}
		}

		private void UpdateWeapon()
		{
			Weapon weapon = raidData.CurrentAvatar.CurrentWeapon;
			weaponIcon.sprite = weaponSpHolder.GetSprite(weapon.Type.ToString().ToLower());
			weaponIcon.SetNativeSize();
			ammoTypeIcon.sprite = ammoTypeSpriteHolder.GetSprite(ArsenalCard.ammoIconPathForWeapon(weapon));
			UpdateAmmo();
			UpdateFreezeState();
		}

		private bool CanShowVideoReload()
		{
			return !usedVideoAdsReload && adsManager != null && InternetChecker.InternetIsON;
		}

		/// <summary>
		/// Switches to the next weapon of the raid, or the axe, that is not frozen; with no other
		/// one, nothing happens. The choice is kept as the mercenary's weapon for the next battles.
		/// </summary>
		private void OnWeaponButtonClicked()
		{
			if (raidData == null || !raidData.CurrentAvatar.IsAlive)
			{
				return;
			}
			// The mercenary's own axe is always at hand besides the raid's guns (RaidData keeps its
			// endless ammo), so an empty gun can be swapped for it.
			var weapons = new List<Weapon>(raidData.CurrentWeapons);
			Weapon axe = Singleton<WeaponsNew>.Instance.getWeaponCheckingLevel(Singleton<Mercenaries>.Instance.getAxeForMercenarieType(raidData.CurrentMerc.Type));
			if (!weapons.Contains(axe))
			{
				weapons.Add(axe);
			}
			int current = weapons.IndexOf(raidData.CurrentAvatar.CurrentWeapon);
			for (int step = 1; step < weapons.Count + 1; step++)
			{
				Weapon next = weapons[(current + step + weapons.Count) % weapons.Count];
				if (next == raidData.CurrentAvatar.CurrentWeapon || raidData.FrozenWeapon.Contains(next.Type))
				{
					continue;
				}

				SingletonMonoBehaviour<SoundManager>.Instance.SwapWeapon();
				OnWeaponChanged(next);
				if (raidData.CurrentMapEvent != MapEvent.SuperArmor)
				{
					Singleton<GlobalInventory>.Instance.EquipWeapon(raidData.CurrentMerc.Type, next.Type, true);
				}
				UpdateWeapon();
				return;
			}
			SingletonMonoBehaviour<SoundManager>.Instance.EmptyAttack();
		}

		private void OnReloadButtonClicked()
		{
			if (raidData == null)
			{
				return;
			}
			OnTryToReload();
			UpdateAmmo();
		}

		/// <summary>
		/// Back presses are held off while the video plays; only a video watched to the end reloads.
		/// </summary>
		private void OnVideoReloadButtonClicked()
		{
			if (raidData == null || waitingForVideo || !CanShowVideoReload())
			{
				return;
			}
			waitingForVideo = true;
			AndroidInputManager.blockedManager = true;
			adsManager.OnRewardedVideoEnded -= RewardedVideoEnded;
			adsManager.OnRewardedVideoEnded += RewardedVideoEnded;
			adsManager.ShowVideoAds(UnityAdsController.Placements.ammo_rv);
		}

		private void RewardedVideoEnded(bool isSuccess)
		{
			StopWaitingForVideo();
			if (isSuccess && raidData != null)
			{
				usedVideoAdsReload = true;
				OnReloadVideoAdsViewed();
				UpdateAmmo();
			}
		}

		private void StopWaitingForVideo()
		{
			if (adsManager != null)
			{
				adsManager.OnRewardedVideoEnded -= RewardedVideoEnded;
			}
			if (waitingForVideo)
			{
				waitingForVideo = false;
				AndroidInputManager.blockedManager = false;
			}
		}
	}
}
