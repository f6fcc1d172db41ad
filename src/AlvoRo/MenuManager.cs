/*
 * Opens, stacks and closes UI menus that are instantiated from serialized prefabs and looked up by
 * their concrete type. Start fills the prefab cache and the opened-menu registry, and the other
 * methods depend on it having run. Opening either hides every opened menu or keeps them, then
 * reuses or instantiates the requested one, puts it on top under menuRoot and initializes it.
 * Closing removes a menu, reveals the topmost remaining one and destroys the closed one. At most
 * one instance per type is ever registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AlvoRo
{
	public class MenuManager : MonoBehaviour, IMenuManager
	{
		[SerializeField]
		private Blackboard blackboard;
		[SerializeField]
		private Transform menuRoot;
		[SerializeField]
		private CommonMenu[] menuPrefabs;
        public event Action<CommonMenu> MenuOpened = (CommonMenu menu) => { };
		public event Action<CommonMenu> MenuClosed = (CommonMenu menu) => { };
		private Dictionary<Type, CommonMenu> openedMenus;
		private Dictionary<Type, CommonMenu> cashedMenuPrefabs;
		public static MenuManager Instance;

		private void Update()
		{
			// Polls AndroidInputManager once per frame.
			AndroidInputManager.Update();
		}
		public CommonMenu OpenMenuSavingOthers<T>() where T : CommonMenu
		{
			Type key = typeof(T);
			CommonMenu menu = this.checkMenu<T>();
			if (menu == null)
			{
				Debug.Log("MenuMananger eror: Cannot open menu, type '" + key + "' not exist.");
				return null;
			}
			return this.instantiateMenu<T>(key, menu);
		}

		/// <summary>
		/// The exact type T is matched against each prefab's runtime type, so a prefab of a
		/// subclass is not found through its base class.
		/// </summary>
		public CommonMenu checkMenu<T>() where T : CommonMenu
		{
			Type key = typeof(T);
			if (!cashedMenuPrefabs.ContainsKey(key))
			{
				return null;
			}
			else
			{
				return cashedMenuPrefabs[key];
			}
		}
		public CommonMenu OpenMenu<T>() where T : CommonMenu
		{
			Type key = typeof(T);
			CommonMenu menu = this.checkMenu<T>();
			if (menu == null)
			{
				Debug.Log("MenuMananger eror: Cannot open menu, type '" + key + "' not exist.");
				return null;
			}
			// Hidden menus stay registered, so CloseMenu can bring them back later.
			foreach (var openedMenu in openedMenus.Values)
			{
				openedMenu.gameObject.SetActive(false);
			}
			return this.instantiateMenu<T>(key, menu);
		}

		private CommonMenu instantiateMenu<T>(Type menuType, CommonMenu menu) where T : CommonMenu
		{
			CommonMenu menu_ref;
			if (openedMenus.ContainsKey(menuType))
			{
				menu_ref = openedMenus[menuType];
				// The GameObject's implicit bool test fails once Unity has destroyed it, so only a
				// live object is reactivated.
				if (menu_ref.gameObject)
				{
					menu_ref.gameObject.SetActive(true);
				}
			}
			else
			{
				menu_ref = Object.Instantiate(menu);
				addMenu(menuType, menu_ref);
			}
			// Reused menus also pass through here, so every open moves the menu to the last
			// sibling, which draws it above the others, and calls Init again.
			menu_ref.transform.SetParent(menuRoot, false);
			menu_ref.transform.localScale = Vector3.one;
			menu_ref.transform.SetAsLastSibling();
			menu_ref.Init(this, blackboard);
			// Both branches above leave the menu registered, so this check passes and MenuOpened
			// is raised on every open.
			if (IsAnyMenuOpened())
			{
				MenuOpened(menu_ref);
			}
			return menu_ref;
		}

		private bool addMenu(Type menuType, CommonMenu newMenu)
		{
			if (!openedMenus.ContainsKey(menuType)){
				openedMenus.Add(menuType, newMenu);
			}
			
			newMenu.gameObject.SetActive(true);
			return true;
		}

		public int GetOpenedMenusCount()
		{
			return openedMenus.Count;
		}

		public CommonMenu GetOpenedMenu<T>() where T : CommonMenu
		{
			Type key = typeof(T);
			CommonMenu menu = openedMenus.ContainsKey(key) ? openedMenus[key] : null;
			if (menu == null)
			{
				Debug.Log("MenuMananger eror: Cannot get menu with type '" + key + "' not exist.");
				return null;
			}
			return menu;
		}

		public bool IsAnyMenuOpened()
		{
			return openedMenus.Count > 0;
		}

		public List<CommonMenu> GetOpenedMenus()
		{
			return openedMenus.Select(p => p.Value).ToList();
		}

		public bool IsOpenedMenu<T>() where T : CommonMenu
		{
			if (openedMenus == null)
			{
				return false;
			}
			return openedMenus.ContainsKey(typeof(T));
		}

		public void CloseMenu<T>() where T : CommonMenu
		{
			Type type = typeof(T);
			CommonMenu menu = openedMenus.ContainsKey(type) ? openedMenus[type] : null;
			if (menu == null)
			{
				Debug.Log("MenuMananger warning: Cannot close menu, opened menu with type '" + type + "' not exist.");
				return;
			}

			openedMenus.Remove(type);
			MenuClosed(menu);
			CommonMenu topMenu = null;
			int index = 0;
			if (openedMenus.Count > 0)
			{
				foreach (var item in openedMenus.Values)
				{
					int sibIndex = item.transform.GetSiblingIndex();
					// Because the test is >=, a menu at sibling index 0 can still be chosen. For
					// example, with remaining menus at indices 0 and 3, the one at 3 is shown.
					if (sibIndex >= index)
					{
						index = sibIndex;
						topMenu = item;
					}
				}
			}
			if (topMenu != null)
			{
				topMenu.gameObject.SetActive(true);
			}
			// MenuClosed handlers receive the menu before Destroy is requested.
			Object.Destroy(menu.gameObject);
		}

		private void Start(){
			Instance = this;
			openedMenus = new Dictionary<Type, CommonMenu>();
			cashedMenuPrefabs = new Dictionary<Type, CommonMenu>();
			foreach (CommonMenu item in menuPrefabs)
			{
				// Two prefabs of the same runtime type make Add throw.
				cashedMenuPrefabs.Add(item.GetType(), item);
			}

		}
	}
}
