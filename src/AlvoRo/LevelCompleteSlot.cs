/*
 * Drives one pickable reward slot. It has three behaviours: a slot-machine spin of two stacked
 * icons that lands on a given item, a card-flip that reveals either that item (with particles) or
 * a question mark, and a blinking highlight while the slot waits to be picked. IsAnimationActive
 * is the shared gate. HideSlot sets it and stops blinking, makeClickable clears it and starts
 * blinking, and a button press only removes the blink and raises OnSlotClicked while it is clear.
 * The coroutines are run by a caller with StartCoroutine. Their tweens target the slot's
 * GameObject so OnDestroy can kill them together.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AlvoRo;
using System.Collections;

namespace AlvoRo
{
    public class LevelCompleteSlot : MonoBehaviour
    {
        #region Public Fields

        /// <summary>
        /// Starts with an empty handler so Invoke never needs a null check, even when nobody has
        /// subscribed.
        /// </summary>
        public event System.Action<LevelCompleteSlot> OnSlotClicked = (r) => { };
        #endregion

        #region Public Properties
        public bool IsAnimationActive { get; set; }
        #endregion

        #region Public Methods

        #endregion

        #region MonoBehaviour Methods

        private void Start()
        {
            button.onClick.AddListener(OnButtonClicked);
        }

        #endregion

        #region Private Methods

        private void OnButtonClicked()
        {
            Debug.Log("clicked " + this.name + "                       " + IsAnimationActive.ToString());
            // Clicks during an animation or after HideSlot are dropped without raising the event.
            if (!IsAnimationActive)
            {
                removeBlinking();
                OnSlotClicked.Invoke(this);
            }
        }

        public void resetScale()
        {
            this.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }

        public IEnumerator ProcessRotateIcons(float rotateTime, IngameItem.ItType finalItem, string[] exceptSpritesNames = null)
        {
            // Clears any scale left by a half-finished flip, so the spin always starts with the
            // slot at full size.
            resetScale();
            float startTime = Time.fixedTime;

            // icon2 waits 25 units above the visible centre and icon1 sits at the centre; each
            // pass slides the upper image down to the centre while the centre image drops to -25.
            icon2.transform.localPosition = new Vector3(0, 25);
            icon1.transform.localPosition = new Vector3(0, 0);

            Image toCenter = icon2;
            Image toBottom = icon1;

            bool needStop;
            do
            {
                // Checked at the start of each pass, so at least one pass runs and the landing
                // pass is the first one that starts after rotateTime seconds; each pass takes at
                // least 0.125 s, so rotateTime 0.5 gives roughly five spinning passes plus the
                // landing one.
                needStop = Time.fixedTime - startTime > rotateTime;
                var sprite = itemSpriteHolder.GetSprite("item_" + finalItem.ToString().ToLower());
                // Only the landing pass shows the requested item (its lower-cased enum name after
                // item_); earlier passes show random sprites that skip any names in
                // exceptSpritesNames.
                toCenter.sprite = needStop ? sprite : itemSpriteHolder.GetRandomSprite(exceptSpritesNames);
                toBottom.sprite = itemSpriteHolder.GetRandomSprite(exceptSpritesNames);

                toCenter.SetNativeSize();
                toBottom.SetNativeSize();

                // On the landing pass the image overshoots to -6 and then settles back to 0 below,
                // giving a small bounce.
                Tweener tween = toCenter.transform.DOLocalMoveY(needStop ? -6 : 0.0f, 0.125f).SetTarget(this.gameObject);
                toBottom.transform.DOLocalMoveY(-25.0f, 0.125f).SetTarget(this.gameObject);
                yield return tween.WaitForCompletion();

                if (needStop)
                {
                    tween = toCenter.transform.DOLocalMoveY(0.0f, 0.125f).SetTarget(this.gameObject);
                    yield return tween.WaitForCompletion();
                }

                // The two images trade roles and the one that just dropped out of view is parked
                // above again, ready for the next pass.
                Image trans = toCenter;
                toCenter = toBottom;
                toBottom = trans;
                toCenter.transform.localPosition = new Vector3(0, 25);

            } while (!needStop);
        }

        public IEnumerator ProcessSelectReward(IngameItem.ItType finalItem)
        {
            // Squashing X to 0 and growing it back reads as a card flip; the sprite is swapped
            // while the slot is edge-on so the change is not seen.
            var tween = transform.DOScaleX(0.0f, 0.15f).SetTarget(this.gameObject);
            yield return tween.WaitForCompletion();

            PlayParticles();

            icon2.transform.localPosition = new Vector3(0, 25);
            icon1.transform.localPosition = new Vector3(0, 0);

            icon1.sprite = itemSpriteHolder.GetSprite("item_" + finalItem.ToString().ToLower());
            icon1.SetNativeSize();

            tween = transform.DOScaleX(1.0f, 0.2f).SetTarget(this.gameObject);
            yield return tween.WaitForCompletion();
        }

        public IEnumerator ProcessRollSlot()
        {
            var tween = transform.DOScaleX(0.0f, 0.15f).SetTarget(this.gameObject);
            yield return tween.WaitForCompletion();

            icon2.transform.localPosition = new Vector3(0, 25);
            icon1.transform.localPosition = new Vector3(0, 0);

            // Same flip as ProcessSelectReward, but it reveals questionSprite and plays no
            // particles.
            icon1.sprite = questionSprite;
            icon1.SetNativeSize();

            tween = transform.DOScaleX(1.0f, 0.2f).SetTarget(this.gameObject);
            yield return tween.WaitForCompletion();
        }

        public void HideSlot()
        {
            IsAnimationActive = true;
            removeBlinking();
        }

        public void makeClickable()
        {
            IsAnimationActive = false;

            addBlinking();
        }

        public void addBlinking()
        {
            // removeBlinking clears the field, so each call adds a fresh Blinking component rather
            // than reusing one.
            removeBlinking(); // remove old
            icon1.color = Color.white;

            if (blinking == null)
            {
                blinking = icon1.gameObject.AddComponent<Blinking>();
            }

            blinking.autoFadeAlpha = 0.5f;
            blinking.steps = -1;
            blinking.time = 0.5f;
        }

        public void removeBlinking()
        {
            if (blinking != null)
            {
                // Tweens targeted at icon1's GameObject are killed and the colour reset to white,
                // so no half-faded alpha is left once blinking stops.
                Destroy(blinking);
                blinking = null;
                DOTween.Kill(icon1.gameObject);
            }
            icon1.color = Color.white;
        }

        public void PlayParticles()
        {
            // The prefab is loaded from Resources once and kept in a static field, so every slot
            // shares that reference afterwards.
            if (particlesPrefab == null)
            {
                particlesPrefab = Resources.Load("Prefabs/ParticleSystem");
            }
            GameObject part_sys = Instantiate(particlesPrefab as GameObject) as GameObject;
            // SetParent keeps the world transform, so position and scale are reset in local space
            // afterwards to put the effect at icon1 inside this slot.
            part_sys.transform.SetParent(transform);
            part_sys.transform.localPosition = icon1.transform.localPosition;
            part_sys.transform.localScale = Vector3.one;
            ParticleSystem particle_sys = part_sys.GetComponent<ParticleSystem>();
            particle_sys.Clear();
            particle_sys.Play();
        }

        public void hideIcon()
        {
            icon1.DOFade(0.0f, 0.2f);
        }

        #endregion
        #region Serialized Fields

        [SerializeField]
        private UnityEngine.UI.Image icon1;

        [SerializeField]
        private UnityEngine.UI.Image icon2;

        [SerializeField]
        private UnityEngine.UI.Button button;

        [SerializeField]
        private SpriteHolder itemSpriteHolder;

        [SerializeField]
        private Sprite questionSprite;

        private Blinking blinking = null;
        public static UnityEngine.Object particlesPrefab = null;

        #endregion

        private void OnDestroy()
        {
            // Kills every tween targeted at this GameObject, which covers the spin and flip tweens
            // above.
            DOTween.Kill(gameObject);
        }
        #region SerializedField Methods

        #endregion
    }
}
