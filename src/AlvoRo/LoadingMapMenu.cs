/*
 * Shows a loading overlay while a raid session starts. It picks the background for the current
 * location, fades the overlay in over 0.4 seconds, starts the session and hides the world map
 * behind it, then holds for 0.4 seconds. Last, it fades out, closes itself and opens the event
 * popup if the raid has a map event.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class LoadingMapMenu : CommonMenu
    {
        [SerializeField]
        private Image levelBackground;
        [SerializeField]
        private SpriteHolder levelSpHolder;

        [SerializeField]
        private CanvasGroup canvasGroup;

        private ScreenManager screenManager;

        private void Start()
        {
            this.screenManager = this.blackboard.GetObject<ScreenManager>();
            StartCoroutine(this.ProcessShow());
        }

        private IEnumerator ProcessShow()
        {
            var raidData = GameManager.Instance.GetRaidData();
            this.levelBackground.sprite = this.levelSpHolder.GetSprite("sector" + raidData.CurrentLocation.Id);
            this.canvasGroup.alpha = 0;
            yield return this.canvasGroup.DOFade(1, 0.4f).SetTarget(this.gameObject).WaitForCompletion();
            // The session starts only once the overlay is fully opaque, so the screen swap happens
            // out of sight.
            GameManager.Instance.StartSession();
            this.screenManager.DeactivateScreen<WorldMapScreen>();
            yield return new WaitForSeconds(0.4f);
            yield return this.canvasGroup.DOFade(0, 0.4f).SetTarget(this.gameObject).WaitForCompletion();
            this.menuManager.CloseMenu<LoadingMapMenu>();

            if (raidData.CurrentMapEvent != MapEvent.NONE)
            {
                (this.menuManager.OpenMenu<MapEventMenu>() as MapEventMenu).SetEvent(raidData.CurrentMapEvent);
            }
        }
    }
}
