using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
	public class InternetChecker : SingletonMonoBehaviour<InternetChecker>
	{
		private bool OnlineLaunch;
		
		public static bool InternetIsON {
			get {
				return Application.internetReachability != NetworkReachability.NotReachable;
			}
		}
		
		private bool lastInternetState = true;
		
		protected override void Awake ()
		{
			base.Awake ();
			OnlineLaunch = lastInternetState = InternetIsON;
		}
		
		/// <summary>
		/// Polls reachability every 2 seconds. Popups fire only on a change of state, not on every
		/// poll.
		/// </summary>
		private IEnumerator CheckInternetConnectionRoutine() {
			if (InternetIsON) {
				// Runs only when the game launched offline. Services and purchase callbacks are
				// then set up once, when a connection first shows.
				if (!OnlineLaunch) {
					//пробуем перелогиниться If we were offline before
					Debug.Log("<color=cyan>Finally Some Internet Connection!</color>");
					OnlineLaunch = true;
					SingletonMonoBehaviour<Integration>.Instance.Init(false); //initializing internet and services
					
					Singleton<ShopHandler>.Instance.SetupPurchaseCallbacks(); // initializing IAP
				}
				//We've got internet or got it back
				if (!lastInternetState) {
					InternetJustAppeared();
				}
				lastInternetState = true;
			} else {
				if (lastInternetState) {
					//just lost the connection
					InternetJustDisappeared();
				}
				lastInternetState = false;
			}
			
			yield return new WaitForSeconds(2f);
			// Each pass starts the next one. StopAllCoroutines in OnDisable ends the chain.
			StartCoroutine(CheckInternetConnectionRoutine());
		}
		
		
		private void InternetJustAppeared() {
			DSPopup.CreateSystem("online", "Internet Just Appeared", false);
			if (Integration.IsConnected) {
				Singleton<CloudSaver>.Instance.Save(); //попробуем очень сразу сохранить данные которые у нас накопились впроисьматии конекта
			}
		}
		
		private void InternetJustDisappeared() {
			DSPopup.CreateSystem("offline", "Internet Just Disappeared", false);
		}
		
		void OnEnable()
		{
			StartCoroutine(CheckInternetConnectionRoutine());
			
			// Loads the cloud save every time this object is enabled while connected, not only at
			// launch.
			if(Integration.IsConnected)
				Singleton<CloudSaver>.Instance.Load(false); //грузим сейв из облака при резюмирвании игры
		}
		
		void OnDisable()
		{
			StopAllCoroutines();
		}
	}
}
