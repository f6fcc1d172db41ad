/*
 * Creates screen instances from serialized prefabs keyed by concrete type and keeps at most one
 * live instance per type under screenRoot. Awake builds the prefab cache and the active-screen
 * registry before any activation.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace AlvoRo
{
	public class ScreenManager : MonoBehaviour, IScreenManager
	{
		/// <summary>
		/// Filled only by ActivateScreen and emptied only by DeactivateScreen.
		/// </summary>
		public Dictionary<Type, CommonScreen> activeScreens { get; private set; }

		[SerializeField]
		private MenuManager menuManager;
		[SerializeField]
		private Blackboard blackboard;
		[SerializeField]
		private Transform screenRoot;
		[SerializeField]
		private CommonScreen[] screenPrefabs;
        private Dictionary<Type, CommonScreen> cashedScreenPrefabs;

		public CommonScreen ActivateScreen<T>() where T : CommonScreen
		{
			Type key = typeof(T);
			// Activating a type again destroys its current instance first, so every call yields a
			// fresh screen.
			if (activeScreens.ContainsKey(key))
			{
				this.DeactivateScreen<T>();
			}
			CommonScreen screen = cashedScreenPrefabs.ContainsKey(key) ? cashedScreenPrefabs[key] : null;
			if (screen == null)
			{
				Debug.Log("ScreenMananger error: Cannot activate screen, type '" + key + "' not exist.");
				return null;
			}
			CommonScreen screen_ref = Object.Instantiate(screen);
			screen_ref.transform.SetParent(screenRoot, false);
			screen_ref.transform.SetAsLastSibling();
			// The screen is registered before Init, so it is already listed in activeScreens while
			// it initializes.
			activeScreens.Add(key, screen_ref);
			screen_ref.Init(this, menuManager, blackboard);
			return screen_ref;
		}

		public void DeactivateScreen<T>() where T : CommonScreen
		{
			Type key = typeof(T);
			CommonScreen screenRef = activeScreens.ContainsKey(key) ? activeScreens[key] : null;
			if (screenRef == null)
			{
				Debug.Log("ScreenMananger warning: Cannot deactivate screen, activated screen with type '" + key + "' not exist. But this is harmless");
				return;
			}
		    activeScreens.Remove(key);
            OnScreenDeactivated(screenRef);
            // Tweens that target the GameObject are killed without completing before the object is
            // destroyed.
            DOTween.Kill(screenRef.gameObject, false);
            Object.Destroy(screenRef.gameObject);
		}

		public event Action<CommonScreen> OnScreenDeactivated = (CommonScreen screen) => {};

		private void Awake()
		{
			activeScreens = new Dictionary<Type, CommonScreen>();
			cashedScreenPrefabs = new Dictionary<Type, CommonScreen>();
			foreach (CommonScreen item in screenPrefabs)
			{
				cashedScreenPrefabs.Add(item.GetType(), item);
			}
		}

		public static void RestartGame()
		{
			// Single mode unloads every loaded scene and loads the one named "initial".
			SceneManager.LoadScene("initial", LoadSceneMode.Single);
		}
	}
}
