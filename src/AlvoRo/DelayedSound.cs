/*
 * Plays an AudioSource once after delayTime seconds, at the SoundManager sound volume, and counts
 * down only while the application is not paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class DelayedSound : MonoBehaviour
    {
        public AudioSource source;
        public float delayTime;


        private bool gamePaused;

        void Start()
        {
            // Stops any playback that already started, so the clip is heard only after the delay.
            source.Stop();
            source.volume = SingletonMonoBehaviour<SoundManager>.Instance.SoundVolume;

            StartCoroutine(ProcessWait(delayTime));
        }

        IEnumerator ProcessWait(float waitTime)
        {
            // Counts down the field, not waitTime, until it drops below zero. A delay of 0 still
            // waits one fixed step.
            while (delayTime >= 0)
            {
                if (!gamePaused)
                {
                    delayTime -= Time.deltaTime;
                }
                yield return new WaitForFixedUpdate();
            }

            source.Play();
        }

        void OnApplicationPause(bool pauseStatus)
        {
            this.gamePaused = pauseStatus;
        }
    }
}
