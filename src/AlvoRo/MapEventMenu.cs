/*
 * Shows a popup describing the map event of the current raid. SetEvent must be called before
 * Start, as LoadingMapMenu does right after opening it, because Start picks the localized text and
 * sprite from the stored event. An event with no matching case leaves both as set in the scene.
 * The OK button, the alternate back button and the Android back key all close the popup and bring
 * back the money bars and arsenal button that Start hid.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AlvoRo
{
   public class MapEventMenu : CommonMenu
   {
      [SerializeField]
      private Button buttonOk;
      
      [SerializeField]
      private Button altBackButton;

      [SerializeField]
      private Image eventImg;

      [SerializeField]
      private Text eventDesc;

      [SerializeField]
      private Sprite carnageSprite;

      [SerializeField]
      private Sprite boxesSprite;

      [SerializeField]
      private Sprite gasesSprite;

      [SerializeField]
      private Sprite superArmorSprite;

      /// <summary>
      /// Holds the default enum value until SetEvent is called.
      /// </summary>
      private MapEvent currentEvent;

      public void SetEvent(MapEvent mapEvent)
      {
         this.currentEvent = mapEvent;
      }

      private void Start()
      {
         this.buttonOk.onClick.AddListener(new UnityAction(this.OnButtonOkClicked));
         this.altBackButton.onClick.AddListener(new UnityAction(this.OnButtonOkClicked));
         SharedPanel.Instance.setVisibleForMoneyBars(false, true, 0f, false);
         SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0f, 0.05f, true);
         switch (this.currentEvent)
         {
            case MapEvent.Carnage:
               this.eventDesc.text = Singleton<LocalizationManager>.Instance.Get("ui.event_carnage");
               this.eventImg.sprite = this.carnageSprite;
               break;
            case MapEvent.Boxes:
               this.eventDesc.text = Singleton<LocalizationManager>.Instance.Get("ui.event_boxes");
               this.eventImg.sprite = this.boxesSprite;
               break;
            case MapEvent.ToxicGas:
               this.eventDesc.text = Singleton<LocalizationManager>.Instance.Get("ui.event_gases");
               this.eventImg.sprite = this.gasesSprite;
               break;
            case MapEvent.SuperArmor:
               this.eventDesc.text = Singleton<LocalizationManager>.Instance.Get("ui.event_superarmor");
               this.eventImg.sprite = this.superArmorSprite;
               break;
         }
      }

      protected override void OnEnable()
      {
         base.OnEnable();
         AndroidInputManager.addEvent(new AndroidInputManager.EventHandler(this.OnButtonOkClicked));
      }

      protected override void OnDisable()
      {
         base.OnDisable();
         AndroidInputManager.removeEvent(new AndroidInputManager.EventHandler(this.OnButtonOkClicked));
      }

      /// <summary>
      /// The popup closes first, then the money bars and arsenal button are shown again, undoing
      /// the hiding done in Start.
      /// </summary>
      private void OnButtonOkClicked()
      {
         this.menuManager.CloseMenu<MapEventMenu>();
         SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0f, false);
         SharedPanel.Instance.setVisibleForArsenalButton(true, true, 0f, 0.05f, true);
      }
   }
}
