/*
 * Plays a fade-through transition: ProcessShow optionally waits, fades the overlay in, raises
 * OnMiddleLoading while the screen is covered, then fades it out and closes the menu. Init must
 * run before Start for the pause flag to apply.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class LoadingBattleMenu : CommonMenu
    {
        /// <summary>
        /// The empty starting handler lets the event be raised without a null check.
        /// </summary>
        public event Action OnMiddleLoading = ()=> { };

        [SerializeField]
        private Image fade;

        private static float animationTime = 0.15f;
        
        bool pause;
        public void Init(bool pauseOnShow){
            pause = pauseOnShow;
        }



        private void Start()
        {
            Resources.Load("Prefabs/MonsterAnimation");
            StartCoroutine(ProcessShow());
        }

        private IEnumerator ProcessShow()
        {
            fade.color = new Color(1f, 1f, 1f, 0f);
            
            if (pause) {
                // The wait is 0.15 × 2 + 0.05 = 0.35 seconds of wall-clock time, checked once per
                // fixed update.
                float waitTime = (animationTime*2) + 0.05f;
                DateTime startTime = DateTime.Now;
                while ((DateTime.Now - startTime).TotalSeconds <= waitTime) {
                    yield return new WaitForFixedUpdate();
                }
            }
            
            var tweener = fade.DOFade(1f, animationTime).SetTarget(gameObject);

            SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0f, false);

            yield return tweener.WaitForCompletion();

            // Subscribers run while the overlay fully covers the screen; the fade-out starts 0.05
            // seconds later.
            OnMiddleLoading();

            {
                var waitTime = 0.05f;
                var startTime = DateTime.Now;
                while ((DateTime.Now - startTime).TotalSeconds <= waitTime)
                {
                    yield return new WaitForFixedUpdate();
                }
            }
            tweener = fade.DOFade(0f, animationTime).SetTarget(gameObject);

            yield return tweener.WaitForCompletion();

            menuManager.CloseMenu<LoadingBattleMenu>();
        }
    }
}
