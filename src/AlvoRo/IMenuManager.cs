using System;

namespace AlvoRo
{
	/// <summary>
	/// What menus, screens and widgets use of MenuManager.
	/// </summary>
	public interface IMenuManager
	{
		event Action<CommonMenu> MenuClosed;

		CommonMenu OpenMenu<T>() where T : CommonMenu;

		void CloseMenu<T>() where T : CommonMenu;

		bool IsOpenedMenu<T>() where T : CommonMenu;

		CommonMenu GetOpenedMenu<T>() where T : CommonMenu;
	}
}
