using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Android back key as a stack of handlers: menus add theirs when shown and remove it when
/// hidden, and a press runs only the handler added last, so the topmost menu reacts. While
/// blockedManager is set (urgent popups, purchases, animations) presses are swallowed.
/// </summary>
public static class AndroidInputManager
{
	public delegate void EventHandler();

	public static bool blockedManager = false;

	private static List<EventHandler> handlers = new List<EventHandler>();

	/// <summary>
	/// Duplicates are kept: a handler added twice has to be removed twice.
	/// </summary>
	public static void addEvent(EventHandler handler)
	{
		if (handler == null)
			return;
		handlers.Add(handler);
	}

	/// <summary>
	/// Removes the latest registration equal to the handler (same method on the same object);
	/// a handler that is not registered is ignored.
	/// </summary>
	public static void removeEvent(EventHandler handler)
	{
		int index = handlers.LastIndexOf(handler);
		if (index >= 0)
		{
			handlers.RemoveAt(index);
		}
	}

	public static void Clear()
	{
		handlers.Clear();
	}

	/// <summary>
	/// Called every frame by MenuManager.
	/// </summary>
	public static void Update()
	{
		if (blockedManager)
			return;
		if (!Input.GetKeyDown(KeyCode.Escape))
			return;
		if (handlers.Count == 0)
			return;

		EventHandler handler = handlers[handlers.Count - 1];
		Debug.Log("AndroidInputManager: back key -> " + handler.Method.Name);
		handler();
	}
}
