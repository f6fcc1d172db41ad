/*
 * Flies a pooled item icon to its destination with the flight inherited from CommonFxFlying. On
 * landing it plays feedback that depends on the item kind, then pulses and frees itself. Init must
 * set itemType before the flight starts, because the landing branch reads it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class FxFlyingItem : CommonFxFlying
    {
        [SerializeField] private Image icon;
        [SerializeField] private SpriteHolder itemSpHolder;

        /// <summary>
        /// Kept from Init so the landing step can choose medkit or reload feedback.
        /// </summary>
        private IngameItem.ItType itemType;

        public void Stop()
        {
            IsUsing = false;
            DOTween.Kill(gameObject);
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            Stop();
        }

        public void Init(Vector2 startPosition, Vector2 endPosition, IngameItem.ItType itType)
        {
            itemType = itType;
            destination = endPosition;
            // The sprite key is "item_" plus the lower-cased ItType name.
            icon.sprite = itemSpHolder.GetSprite("item_" + itType.ToString().ToLower());
            icon.SetNativeSize();
            Init(startPosition, endPosition);
            StartCoroutine(ProcessFlying());
        }

        private IEnumerator ProcessFlying()
        {
            // Unlike the ammo and credits icons, the flight values here are fixed, so every item
            // flies the same way.
            yield return StartCoroutine(ProcessFlying(0.1f, 0.06f));

            // A medkit shows a heal label at posY -110 and posX -56 and plays the medkit sound.
            // Every other kind plays the reload sound.
            if (IngameItem.GetItemKind(itemType) == IngameItem.ItKind.Medkit)
            {
                FxLabelManager.Instance.ShowHeal(-110, -56);
                SingletonMonoBehaviour<SoundManager>.Instance.UseMedkit();
            }
            else
            {
                SingletonMonoBehaviour<SoundManager>.Instance.ReloadWeapon();
            }
            transform.localScale = new Vector3(2.5f, 2.5f, 1);
            // SetTarget ties the pulse to this gameObject so Stop can kill it.
            transform.DOScale(new Vector3(1, 1f, 1), 0.3f).SetTarget(gameObject).OnComplete(() =>
            {
                IsUsing = false;
                gameObject.SetActive(false);
            });
        }
    }
}
