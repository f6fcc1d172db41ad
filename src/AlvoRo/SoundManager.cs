/*
 * Plays all game audio through one music AudioSource, which cycles random battle tracks with
 * fades, and a pool of effect sources that each event method fills with its clip. Volume settings
 * live in PlayerPrefs with a default of 1 and are scaled by per-source maximums, while effects
 * read the cached soundVolume. Every DOTween tween and delayed call is targeted at this
 * GameObject, so PlayMusic and StopMusic can kill all pending ones in a single call. Start keeps
 * music silent until PlayMusic fades it in. SaveMusicSoundVolume, SetMusicSoundVolumeTo0 and
 * RestoreMusicSoundVolume let callers mute for a while and later bring back the earlier levels.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace AlvoRo {
    public class SoundManager : SingletonMonoBehaviour<SoundManager> {
        [SerializeField]
        private AudioSource musicSource;
        [SerializeField]
        private AudioSource[] soundSources;
        [SerializeField]
        private AudioClip buttonTapClip;
        [SerializeField]
        private AudioClip bordersOpenClip;
        [SerializeField]
        private AudioClip[] battleOstClips;
        [SerializeField]
        private AudioClip slotRotateClip;
        [SerializeField]
        private AudioClip slotSelectedClip;
        [SerializeField]
        private AudioClip spinClip;
        [SerializeField]
        private AudioClip upgradeClip;
        [SerializeField]
        private AudioClip goldboxOpenClip;
        [SerializeField]
        private AudioClip cardTouchedClip;
        [SerializeField]
        private AudioClip goldcardTouchedClip;
        [SerializeField]
        private AudioClip useMedkitClip;
        [SerializeField]
        private AudioClip swapWeaponClip;
        [SerializeField]
        private AudioClip reloadWeaponClip;
        [SerializeField]
        private AudioClip critAttackClip;
        [SerializeField]
        private AudioClip emptyAttackClip;
        [SerializeField]
        private AudioClip missAttackClip;
        [SerializeField]
        private AudioClip[] searchItemClips;
        [SerializeField]
        private AudioClip[] moneyGainClips;
        [SerializeField]
        private AudioClip[] zombieDeadClips;
        [SerializeField]
        private AudioClip[] ghoulDeadClips;
        [SerializeField]
        private AudioClip[] spiderDeadClips;
        [SerializeField]
        private AudioClip[] ghostDeadClips;
        [SerializeField]
        private AudioClip[] golemDeadClips;
        [SerializeField]
        private AudioClip[] cyborgDeadClips;
        [SerializeField]
        private AudioClip[] axeAttackClips;
        [SerializeField]
        private AudioClip bfgAttackClip;
        [SerializeField]
        private AudioClip chainsawAttackClip;
        [SerializeField]
        private AudioClip pistolAttackClip;
        [SerializeField]
        private AudioClip chaingunAttackClip;
        [SerializeField]
        private AudioClip rifleAttackClip;
        [SerializeField]
        private AudioClip shotgunAttackClip;
        [SerializeField]
        private AudioClip plasmagunAttackClip;
        [SerializeField]
        private AudioClip rocketLauncherAttackClip;
        [SerializeField]
        private AudioClip sniperRifleAttackClip;
        [SerializeField]
        private AudioClip gameOverClip;
        [SerializeField]
        private AudioClip levelCompleteClip;
        [SerializeField]
        private AudioClip perkActiveClip;
        [SerializeField]
        private AudioClip shipUpgradeClip;
        [SerializeField]
        private AudioClip shipSearchClip;
        [SerializeField]
        private AudioClip boxAttackClip;
        [SerializeField]
        private AudioClip questCompleteClip;

        [SerializeField] private AudioClip arsenalReclick;

        /// <summary>
        /// A setting of 1 gives a music source volume of 0.3, and a setting of 0.5 gives 0.15.
        /// </summary>
        private const float MaxMusicSourceVolume = 0.3f;
        private const float MaxSoundSourceVolume = 1.0f;

        public const string MusicVolumeKey = "SoundManager.MusicVolume";
        public const string SoundVolumeKey = "SoundManager.SoundVolume";

        // The volumes last applied: 0 while SetMusicSoundVolumeTo0 mutes, though the prefs keep
        // the saved ones.
        private float musicVolume;
        private float soundVolume;

        /// <summary>
        /// Index of the current track; getNewMusicTrackIndex avoids drawing it again.
        /// </summary>
        private int nextMusicTrack;

        /// <summary>
        /// A negative value means nothing has been saved, so RestoreMusicSoundVolume skips it.
        /// These are static and shared by every instance.
        /// </summary>
        private static float savedMusicVolume=-10;
        private static float savedSoundVolume=-10;
        /// <summary>
        /// The getter reads the stored preference, not the field. The setter stores the value,
        /// caches it, and sets the source volume at once without a fade.
        /// </summary>
        public float MusicVolume
        {
            get
            {
                return PlayerPrefs.GetFloat(MusicVolumeKey, 1);
            }
            set
            {
                PlayerPrefs.SetFloat(MusicVolumeKey, value);
                musicVolume = value;
                SetMusicVolume(value);
            }
        }

        /// <summary>
        /// The setter also updates soundVolume and every effect source through SetSoundsVolume.
        /// </summary>
        public float SoundVolume
        {
            get
            {
                return PlayerPrefs.GetFloat(SoundVolumeKey, 1);
            }
            set
            {
                PlayerPrefs.SetFloat(SoundVolumeKey, value);
                SetSoundsVolume(value);
            }
        }

        /// <summary>
        /// Based on the stored preference, not on the currently applied soundVolume.
        /// </summary>
        public bool soundEnabled
        {
            get
            {
                return this.SoundVolume > 0;
            }
        }

        private void Start()
        {
            // Music starts at zero volume; the first fade in ProcessPlayMusic raises it.
            SetMusicVolume(0);
            SetSoundsVolume(SoundVolume);
        }

        public void PlayMusic()
        {
            Debug.Log("<color=cyan>PlayMusic</color>");
            // Kills pending tweens without completing them, including a fade-out or delayed stop
            // left by StopMusic, so that they cannot cut off the new music.
            DOTween.Kill(gameObject, false);
            musicVolume = MusicVolume;
            // Started by name so that StopMusic can stop it by name.
            StartCoroutine("ProcessPlayMusic");
        }

        public void RestoreMusic() {
            // Fades back to the stored level over two seconds without restarting the loop, so it
            // fits after StopMusic(false).
            musicSource.DOFade(GetAudioSourceVolume(MaxMusicSourceVolume, MusicVolume), 2f).SetTarget(gameObject);
        }

        public void StopMusic(bool stop = true)
        {
            Debug.Log("<color=cyan>StopMusic</color>");
            DOTween.Kill(gameObject, false);
            // Stops the music loop PlayMusic started, unless the clip is left playing (stop=false)
            // for RestoreMusic, which goes on with the same loop.
            if (stop) StopCoroutine("ProcessPlayMusic");

            // Fades out over 0.25 s, and the delayed call stops the clip just as the fade ends.
            // Both are targeted, so a later PlayMusic cancels them.
            musicSource.DOFade(0, 0.25f).SetTarget(gameObject);
            DOVirtual.DelayedCall(0.25f, () => {
                if (stop)
                {
                    musicSource.Stop();
                }
            }).SetTarget(gameObject);
        }

        private IEnumerator ProcessPlayMusic()
        {
            // Makes sure the source is enabled before it plays.
            musicSource.enabled = true;

            while (true)
            {
                // With music volume at 0 (or muted by SetMusicSoundVolumeTo0) the fades are
                // skipped, but the tracks still play and loop at silent volume.
                if (this.musicVolume != 0)
                {
                    // Fades up over one second to the level cached by PlayMusic.
                    musicSource.DOFade(GetAudioSourceVolume(MaxMusicSourceVolume, musicVolume), 1).SetTarget(this.gameObject);
                }

                nextMusicTrack = getNewMusicTrackIndex;

                musicSource.clip = battleOstClips[nextMusicTrack];
                musicSource.Play();

                // Checked every frame; it ends one second before the clip's end to leave room for
                // the one-second fade-out. A clip shorter than a second ends the wait at once.
                yield return new WaitWhile(() => {
                    return musicSource.time + 1 < musicSource.clip.length;
                });

                if (this.musicVolume != 0)
                {
                    var fadeOutTween = musicSource.DOFade(0, 1).SetTarget(this.gameObject);
                    yield return fadeOutTween.WaitForCompletion();
                }
            }
        }

        /// <summary>
        /// Draws again until the index differs from nextMusicTrack, so it needs at least two clips.
        /// Because nextMusicTrack starts at 0, the first track is never clip 0.
        /// </summary>
        private int getNewMusicTrackIndex {
            get {
                var newIndex = UnityEngine.Random.Range(0, battleOstClips.Length);
                if(newIndex == nextMusicTrack) {
                    return getNewMusicTrackIndex;
                } else {
                    return newIndex;
                }
            }
        }

        public void ButtonClick()
        {
            PlaySound(buttonTapClip);
        }

        public void Spin()
        {
            PlaySound(spinClip);
        }

        public void QuestComplete()
        {
            PlaySound(questCompleteClip);
        }

        public void GoldboxOpen()
        {
            PlaySound(goldboxOpenClip);
        }

        public void SearchItem()
        {
            PlaySound(searchItemClips[UnityEngine.Random.Range(0, searchItemClips.Length)]);
        }

        public void BoxAttack()
        {
            PlaySound(boxAttackClip);
        }

        public void GameOver()
        {
            PlaySound(gameOverClip);
        }

        public void LevelComplete()
        {
            PlaySound(levelCompleteClip);
        }

        public void UseMedkit()
        {
            PlaySound(useMedkitClip);
        }

        public void WeaponAttack(Weapon.WpType weaponType)
        {
            // A random pitch in 0.85–1.15 makes repeated shots sound different. Weapon types not
            // listed below play nothing.
            var pitch = UnityEngine.Random.Range(0.85f, 1.15f);
            switch (weaponType)
            {
                case Weapon.WpType.ScoutAxe:
                case Weapon.WpType.DeltaScoutAxe:
                case Weapon.WpType.TrooperAxe:
                case Weapon.WpType.CommandosAxe:
                case Weapon.WpType.HellStrikerAxe:
                case Weapon.WpType.MedicAxe:
                case Weapon.WpType.SniperAxe:
                case Weapon.WpType.DeltasquadAxe:
                    // axe
                        PlaySound(axeAttackClips[UnityEngine.Random.Range(0, axeAttackClips.Length)], pitch:pitch);
                        break;

                case Weapon.WpType.Chainsaw1:
                case Weapon.WpType.Chainsaw2:
                case Weapon.WpType.Chainsaw3:
                case Weapon.WpType.Chainsaw4:
                        PlaySound(chainsawAttackClip, pitch:pitch);
                        break;

                case Weapon.WpType.Pistol1:
                case Weapon.WpType.Pistol2:
                case Weapon.WpType.Pistol3:
                case Weapon.WpType.Pistol4:
                        // Pistol shots play at 0.6 of the effect volume.
                        PlaySound(pistolAttackClip, 0.6f, pitch:pitch);
                        break;

                case Weapon.WpType.Shotgun1:
                case Weapon.WpType.Shotgun2:
                case Weapon.WpType.Shotgun3:
                case Weapon.WpType.Shotgun4:
                        PlaySound(shotgunAttackClip, pitch:pitch);
                        break;

                case Weapon.WpType.Rifle1:
                case Weapon.WpType.Rifle2:
                case Weapon.WpType.Rifle3:
                case Weapon.WpType.Rifle4:
                        PlaySound(rifleAttackClip, pitch:pitch);
                        break;

                case Weapon.WpType.Plasmagun1:
                case Weapon.WpType.Plasmagun2:
                case Weapon.WpType.Plasmagun3:
                case Weapon.WpType.Plasmagun4:
                        PlaySound(plasmagunAttackClip, pitch:pitch);
                        break;

                case Weapon.WpType.Chaingun1:
                case Weapon.WpType.Chaingun2:
                case Weapon.WpType.Chaingun3:
                case Weapon.WpType.Chaingun4:
                case Weapon.WpType.CyborgChaingun:
                        PlaySound(chaingunAttackClip, pitch:pitch);
                        break;

                case Weapon.WpType.RocketLauncher1:
                case Weapon.WpType.RocketLauncher2:
                case Weapon.WpType.RocketLauncher3:
                case Weapon.WpType.RocketLauncher4:
                        PlaySound(rocketLauncherAttackClip, pitch:pitch);
                        break;

                case Weapon.WpType.Bfg1:
                case Weapon.WpType.Bfg2:
                case Weapon.WpType.Bfg3:
                case Weapon.WpType.Bfg4:
                        PlaySound(bfgAttackClip, pitch:pitch);
                        break;

                case Weapon.WpType.SniperRifle1:
                case Weapon.WpType.SniperRifle2:
                case Weapon.WpType.SniperRifle3:
                case Weapon.WpType.SniperRifle4:
                        PlaySound(sniperRifleAttackClip, pitch:pitch);
                        break;
            }
        }

        public void SwapWeapon()
        {
            PlaySound(swapWeaponClip);
        }

        public void ReloadWeapon()
        {
            PlaySound(reloadWeaponClip);
        }

        public void Upgrade()
        {
            PlaySound(upgradeClip);
        }

        public void UpgradeSpaceship()
        {
            PlaySound(shipUpgradeClip);
        }

        public void SearchSpaceship()
        {
            PlaySound(shipSearchClip);
        }

        public void ActivePerk()
        {
            PlaySound(perkActiveClip);
        }

        public void MissAttack()
        {
            PlaySound(missAttackClip);
        }

        public void CritAttack()
        {
            PlaySound(critAttackClip);
        }

        public void EmptyAttack()
        {
            PlaySound(emptyAttackClip);
        }

        public void CardTouched()
        {
            PlaySound(cardTouchedClip);
        }

        public void MonsterDead(Monster.MnFamily monsterFamily)
        {
            // Volume in 0.75–1 and pitch in 0.85–1.15 are randomized per death. Families not
            // listed play nothing.
            var volume = UnityEngine.Random.Range(0.75f, 1f);
            var pitch = UnityEngine.Random.Range(0.85f, 1.15f);

            switch (monsterFamily)
            {
                case Monster.MnFamily.Ghouls:
                    PlaySound(ghoulDeadClips[UnityEngine.Random.Range(0, ghoulDeadClips.Length)], volume, pitch);
                    break;
                case Monster.MnFamily.Ghosts:
                    PlaySound(ghostDeadClips[UnityEngine.Random.Range(0, ghostDeadClips.Length)], volume, pitch);
                    break;
                case Monster.MnFamily.Spiders:
                    PlaySound(spiderDeadClips[UnityEngine.Random.Range(0, spiderDeadClips.Length)], volume, pitch);
                    break;
                case Monster.MnFamily.Golems:
                    PlaySound(golemDeadClips[UnityEngine.Random.Range(0, golemDeadClips.Length)], volume, pitch);
                    break;
                case Monster.MnFamily.Zombies:
                    PlaySound(zombieDeadClips[UnityEngine.Random.Range(0, zombieDeadClips.Length)], volume, pitch);
                    break;
                case Monster.MnFamily.Cyborgs:
                    PlaySound(cyborgDeadClips[UnityEngine.Random.Range(0, cyborgDeadClips.Length)], volume, pitch);
                    break;
            }
        }

        public void GoldcardTouched()
        {
            PlaySound(goldcardTouchedClip, 0.5f);
        }

        public void SlotSelected()
        {
            PlaySound(slotSelectedClip);
        }

        public void ArsenaReclick(float volume = 1f) {
            PlaySound(arsenalReclick, volume);
        }

        public void SlotRotate(float duration)
        {
            StartCoroutine(ProcessSlotRotate(duration));
        }

        /// <summary>
        /// Claims one source and replays the clip each time it finishes until duration seconds of
        /// fixed time have passed, at half the effect volume. The last play is not stopped early.
        /// </summary>
        private IEnumerator ProcessSlotRotate(float duration)
        {
            var startTime = Time.fixedTime;
            var source = GetFreeSoundSource();
            while (Time.fixedTime - startTime <= duration)
            {
                if (!source.isPlaying)
                {
                    source.volume = GetAudioSourceVolume(MaxSoundSourceVolume, soundVolume * 0.5f);
                    source.pitch = 1f;
                    source.clip = slotRotateClip;
                    source.Play();
                }
                yield return null;
            }
        }

        public void MoneyGain()
        {
            StartCoroutine(ProcessMoneyGain());
        }

        private IEnumerator ProcessMoneyGain()
        {
            // The bound is re-rolled on every check, so the loop plays at least five and at most
            // nine clips, with a gap of 1.4 times each clip's length.
            for (int i = 0; i < 5 + UnityEngine.Random.Range(0, 5); i++)
            {
                var clip = moneyGainClips[UnityEngine.Random.Range(0, moneyGainClips.Length)];
                PlaySound(clip);
                yield return new WaitForSeconds(clip.length * 1.4f);
            }
        }

        /// <summary>
        /// volume is relative to the effect setting. For example, soundVolume 0.8 with volume 0.5
        /// gives a source volume of 0.4.
        /// </summary>
        private void PlaySound(AudioClip clip, float volume = 1f, float pitch = 1f)
        {
            var source = GetFreeSoundSource();

            source.clip = clip;
            source.pitch = pitch;
            source.volume = GetAudioSourceVolume(MaxSoundSourceVolume, soundVolume * volume);
            source.Play();
        }

        /// <summary>
        /// Returns the first idle source. When all sources are busy, source 0 is reused and
        /// whatever it was playing is cut off.
        /// </summary>
        private AudioSource GetFreeSoundSource()
        {
            foreach (AudioSource source in soundSources)
            {
                if (!source.isPlaying)
                {
                    return source;
                }
            }

            return soundSources[0];
        }

        private void SetMusicVolume(float volume)
        {
            musicSource.volume = GetAudioSourceVolume(MaxMusicSourceVolume, volume);
        }

        private void SetSoundsVolume(float volume)
        {
            soundVolume = volume;
            foreach (AudioSource source in soundSources)
            {
                source.volume = GetAudioSourceVolume(MaxSoundSourceVolume, volume);
            }
        }

        /// <summary>
        /// Linear scaling: the maximum times the setting.
        /// </summary>
        private float GetAudioSourceVolume(float audioSourceMaxVolume, float volume)
        {
           return audioSourceMaxVolume * volume;
        }


        /// <summary>
        /// Snapshots the stored settings into the statics for later restoring.
        /// </summary>
        public void SaveMusicSoundVolume() {
            savedMusicVolume = MusicVolume;
            savedSoundVolume = SoundVolume;
        }

        /// <summary>
        /// Writes back through the setters, which reapplies the volumes to the sources right away.
        /// </summary>
        public void RestoreMusicSoundVolume() {
            Debug.Log("Restore Music!");
            if(savedMusicVolume>=0)
                MusicVolume = savedMusicVolume;
            if(savedSoundVolume>=0)
                SoundVolume = savedSoundVolume;
        }

        public void SetMusicSoundVolumeTo0(bool autoReturn = false) {
            Debug.Log("Music to zero!");
            // The setters silence the sources and the cached fields, but they also write 0 into
            // the prefs.
            MusicVolume = 0;
            SoundVolume = 0;
            // Puts the saved snapshot back into the prefs, so SaveMusicSoundVolume has to run
            // before this for the stored settings to keep their real levels.
            PlayerPrefs.SetFloat(MusicVolumeKey, savedMusicVolume);
            PlayerPrefs.SetFloat(SoundVolumeKey, savedSoundVolume);
            if(autoReturn)
                DOVirtual.DelayedCall(20, () => {
                    RestoreMusicSoundVolume();
                });
        }
    }
}
