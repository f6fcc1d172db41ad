/*
 * Flies a pooled ammo icon from one point to another. Init picks the sprite for the ammo type and
 * runs the flight inherited from CommonFxFlying. A landing pulse then clears IsUsing and hides the
 * object. Stop and OnDisable end it early by killing every tween tagged with the gameObject.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class FxFlyingAmmo : CommonFxFlying
    {
        [SerializeField] private Image icon;
        [SerializeField] private SpriteHolder itemSpHolder;

        public void Stop()
        {
            IsUsing = false;
            // As in the other flying icons: the landing tween is killed so its OnComplete cannot
            // run on a reused object.
            DOTween.Kill(gameObject);
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // Any deactivation goes through Stop, so IsUsing is reset even when the icon is hidden
            // in mid-flight.
            Stop();
        }

        public void Init(Vector2 startPosition, Vector2 endPosition, IngameItem.AmmoType ammoType)
        {
            destination = endPosition;
            // The sprite key is "icon_ammo_" plus the lower-cased enum name, so sprites must be
            // named to match each AmmoType.
            icon.sprite = itemSpHolder.GetSprite("icon_ammo_" + ammoType.ToString().ToLower());
            icon.SetNativeSize();
            Init(startPosition, endPosition);
            StartCoroutine(ProcessFlying());
        }

        private IEnumerator ProcessFlying()
        {
            // The base flight gets random values from these two ranges, so each icon moves a
            // little differently.
            yield return StartCoroutine(ProcessFlying(Random.Range(0.25f, 0.35f), Random.Range(0.05f, 0.07f)));

            // Landing pulse: scale jumps to 2.5 and shrinks to 1 over 0.3 s. SetTarget lets Stop
            // kill it before its OnComplete runs.
            transform.localScale = new Vector3(2.5f, 2.5f, 1);
            transform.DOScale(new Vector3(1, 1f, 1), 0.3f).SetTarget(gameObject).OnComplete(() =>
            {
                IsUsing = false;
                gameObject.SetActive(false);
            });
        }
    }
}
