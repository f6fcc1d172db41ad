/*
 * Exit confirmation menu: the cancel button, the alternate back button and the Android back key
 * all close it, and the public Exit ends the app.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class ExitMenu : CommonMenu {
	
		[SerializeField]
		private Button exitButton;
		[SerializeField]
		private Button cancelButton;
		[SerializeField]
		private Button altBackButton;

		void Start () {
			cancelButton.onClick.AddListener(OnCancelButtonClicked);
			altBackButton.onClick.AddListener(OnCancelButtonClicked);
		}

		protected override void OnEnable() {
			base.OnEnable();

			AndroidInputManager.addEvent(OnCancelButtonClicked);
		}

		protected override void OnDisable() {
			base.OnDisable();

			AndroidInputManager.removeEvent(OnCancelButtonClicked);
		}

		/// <summary>
		/// Clears the back handlers, runs the game's pause handling, collapses the startup borders,
		/// then quits after one second.
		/// </summary>
		public void Exit() {
			AndroidInputManager.Clear();
			GameManager.Instance.OnApplicationPause(true);
			StartupBorders.Instance.animateHeightTo(0, false);
			DOVirtual.DelayedCall(1, delegate() {
				Application.Quit();
			});
		}

		private void OnCancelButtonClicked() {
			menuManager.CloseMenu<ExitMenu>();
		}
	}
}
