/*
 * Shows the intro until its duration of unpaused time passes or skip is pressed, then has the
 * screen manager deactivate the screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AlvoRo;
using DG.Tweening;

namespace AlvoRo {
public class IntroScreen : CommonScreen {
	
    public float duration;

    [SerializeField] private Button skipButton;

    private bool gamePaused;

    private void Start () {
        StartCoroutine(ProcessIntro(duration));
        skipButton.onClick.AddListener (OnSkipButtonPressed);
    }

    /// <summary>
    /// Subtracts Time.deltaTime after each fixed-update wait, but only while the app is not paused.
    /// The loop ends once waitTime drops below zero.
    /// </summary>
    private IEnumerator ProcessIntro (float waitTime) {
        while (waitTime >= 0) {
            if (!gamePaused) {
                waitTime -= Time.deltaTime;
            }

            yield return new WaitForFixedUpdate ();
        }

        screenManager.DeactivateScreen<IntroScreen>();
    }

    private void OnSkipButtonPressed () {
        screenManager.DeactivateScreen<IntroScreen> ();
    }

    /// <summary>
    /// A paused application freezes the intro countdown until it resumes.
    /// </summary>
    private void OnApplicationPause (bool pauseStatus) {
        gamePaused = pauseStatus;
    }
}
}
