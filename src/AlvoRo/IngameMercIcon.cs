/*
 * Shows a mercenary portrait in a match, with an optional exoskeleton overlay, and can swap it for
 * a random corpse sprite. Clicking it when mercenarie is set opens one detail card on the shared
 * panel. The card registers closeCard with AndroidInputManager, and closeCard kills its tweens,
 * destroys it and unregisters itself.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace AlvoRo
{
    public class IngameMercIcon : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [SerializeField] private Image mercIcon;
        [SerializeField] private Image exoskeletonIcon;
        [SerializeField] private SpriteHolder mercSpHolder;
        [SerializeField] private SpriteHolder corpseSpriteHolder;
        [SerializeField] private Object mercenarieCardPrefab;

        private MercenarieCard mercenarieCard;

        public bool touchable;
        public Mercenarie mercenarie;

        public void Init(string mercIconName, bool useArmor)
        {

            mercIcon.sprite = mercSpHolder.GetSprite(mercIconName);            
            mercIcon.SetNativeSize();
            exoskeletonIcon.gameObject.SetActive(useArmor);
            // With armour the portrait moves up 4.5 units to sit in the exoskeleton; without
            // armour it stays at the origin.
            mercIcon.transform.localPosition = useArmor ? new Vector3(0, 4.5f, 0) : new Vector3(0, 0, 0);
        }

        public void MakeCorpse()
        {
            // Picks a random corpse sprite, resets the offset and hides the armour, so calling
            // Init again restores the portrait.
            mercIcon.sprite =  corpseSpriteHolder.GetRandomSprite();
            mercIcon.SetNativeSize();
            mercIcon.transform.localPosition = new Vector3(0, 0, 0);
            exoskeletonIcon.gameObject.SetActive(false);
        }

        private void addMercenarieCard(Mercenarie merc)
        {
            // Only one card may be open at a time; further clicks do nothing until closeCard
            // clears the field.
            if (mercenarieCard != null)
                return;

            // Loads the prefab from Resources only when the field is empty and caches it there.
            if (mercenarieCardPrefab == null)
                mercenarieCardPrefab = Resources.Load("Prefabs/MercenarieCard");

            GameObject mercenarieCardObj = Instantiate(mercenarieCardPrefab as GameObject);

            // Parents the card to SharedPanel, resets its scale and places it 20 units up.
            mercenarieCardObj.transform.SetParent(SharedPanel.Instance.transform);
            mercenarieCardObj.transform.localScale = Vector3.one;
            mercenarieCardObj.transform.localPosition = Vector3.up * 20;
            mercenarieCard = mercenarieCardObj.GetComponent<MercenarieCard>();
            mercenarieCard.hasOwnFade = true;
            mercenarieCard.touchable = false;
            mercenarieCard.Init(merc, true);

            // Registering closeCard here matches the removeEvent call in closeCard.
            AndroidInputManager.addEvent(closeCard);

            // Adds perk lines after 0.1 s of unscaled time. The tween targets the card so
            // closeCard can kill it first.
            DOVirtual.DelayedCall(0.1f, () => mercenarieCard.addPerkLines(), true).SetTarget(mercenarieCard.gameObject);
        }

        private void closeCard()
        {
            if (mercenarieCard != null)
            {
                // Killing first stops the pending perk-line call from running on a destroyed card.
                DOTween.Kill(mercenarieCard.gameObject);
                Destroy(mercenarieCard.gameObject);
                mercenarieCard = null;
                AndroidInputManager.removeEvent(closeCard);
            }
        }

        public void OnPointerDown(PointerEventData data) { }
        public void OnPointerUp(PointerEventData data) { }
        public void OnPointerClick(PointerEventData data)
        {
            // Icons without a mercenarie assigned ignore clicks.
            if (mercenarie == null)
                return;

            addMercenarieCard(mercenarie);
        }
    }
}
