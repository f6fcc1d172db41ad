/*
 * A stats screen that refreshes each StatPanel whenever it is shown and closes on either back
 * button or the Android back key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class TotalProgressMenu : CommonMenu
    {
        [SerializeField]
        Button backButton;
        [SerializeField]
        Button altBackButton;
        [SerializeField]
        List<StatPanel> statPanels;

        void Start()
        {
            backButton.onClick.AddListener(OnBackButtonClicked);
            altBackButton.onClick.AddListener(OnBackButtonClicked);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The Android back handler is registered only while enabled, so a hidden menu ignores
            // it.
            AndroidInputManager.addEvent(OnBackButtonClicked);
            foreach (var statPanel in statPanels)
            {
                statPanel.UpdateState();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            AndroidInputManager.removeEvent(OnBackButtonClicked);
        }

        void OnBackButtonClicked()
        {
            menuManager.CloseMenu<TotalProgressMenu>();
        }

    }
}
