/*
 * A two-state button whose background sprite and localized caption follow IsToggled. A click flips
 * IsToggled, which redraws through Refresh, and then raises OnToggled; Refresh also runs at Start
 * and on each language change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class ToggleButton : MonoBehaviour 
	{
		[SerializeField] Image	 background = null;
		[SerializeField] Button  button     = null;
		[SerializeField] Text    caption    = null;
		[SerializeField] Sprite  spriteOff  = null;
		[SerializeField] Sprite  spriteOn   = null;

        bool isToggled = false;
        public bool IsToggled
        {
            get { return isToggled; }
            // Setting from code redraws but does not raise OnToggled.
            set { isToggled = value; Refresh(); }
        }

        /// <summary>
        /// Starts with an empty delegate so OnToggled() can be invoked without subscribers and
        /// without a null check.
        /// </summary>
        public event Action OnToggled = () => { };

		// Use this for initialization
		void Start () 
		{
			button.onClick.AddListener(OnButtonClicked);
			Refresh();

			Singleton<LocalizationManager>.Instance.OnLangChanged += OnLangChanged;
		}

		void OnDestroy()
		{
			Singleton<LocalizationManager>.Instance.OnLangChanged -= OnLangChanged;
		}

		void OnButtonClicked()
		{
			IsToggled = !IsToggled;
			OnToggled();
		}

		void OnLangChanged()
		{
			Refresh();
		}

		void Refresh()
		{
			background.sprite = IsToggled ? spriteOn : spriteOff;
			// Looks up "ui.settings.on" or "ui.settings.off".
			caption.text = Singleton<LocalizationManager>.Instance.Get("ui.settings" + (IsToggled ? ".on" : ".off"));
			caption.alignment = TextAnchor.MiddleCenter;
			// The caption shifts 6 units left when on and 6 right when off.
			caption.rectTransform.anchoredPosition = new Vector2((isToggled ? -6 : 6), 0);
		}
	}
}
