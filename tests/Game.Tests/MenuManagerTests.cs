/*
 * Checks that the menu manager keeps one menu at a time, driving the engine clock by hand. Menus
 * are built as inactive children of the manager, and each show, pop or disable is followed by a
 * second of steps so its transition can finish. The asserts compare the enabled state, which flips
 * at once, with the GameObject's active flag, which only clears after the wait.
 */
using UnityEngine;
using Xunit;

public class MenuManagerTests
{
	static T Menu<T>(MenuManager mm) where T : MenuController
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.SetParent(mm.transform);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static void Wait(float seconds)
	{
		// Steps in fixed 0.05 s increments, so Wait(1) runs about twenty frames.
		for (float t = 0; t < seconds; t += 0.05f)
			Engine.Step(0.05f);
	}

	// The menu jobs rest on these: showing a menu closes the open one, PopMenu goes back to the one
	// before, DisableMenus leaves none, and listeners hear of each move.
	[Fact]
	public void OneMenuAtATime()
	{
		Engine.Reset();
		MenuManager mm = new GameObject("MenuManager").AddComponent<MenuManager>();
		mm.connectingMenu = Menu<ConnectingMenuController>(mm);
		mm.reconnectingMenu = Menu<ReconnectingMenuController>(mm);
		MenuManager.EventType lastEvent = MenuManager.EventType.Enabled;
		int enabledEvents = 0;
		mm.EventCallbacks += (type, menu) => lastEvent = type;
		mm.EnableMenuCallbacks += menu => enabledEvents++;

		mm.ShowConnectingMenu();
		Wait(1);
		Assert.Same(mm.connectingMenu, mm.ActiveMenus[0]);
		mm.ShowReconnectingMenu();
		Assert.False(mm.IsMenuEnabled(mm.connectingMenu));
		Wait(1);
		Assert.False(mm.connectingMenu.gameObject.activeSelf);
		Assert.Single(mm.ActiveMenus);
		Assert.True(mm.IsMenuEnabled(mm.reconnectingMenu));

		mm.PopMenu();
		Wait(1);
		Assert.True(mm.IsMenuEnabled(mm.connectingMenu));
		Assert.False(mm.reconnectingMenu.gameObject.activeSelf);

		mm.DisableMenus();
		Assert.False(mm.IsAnyMenuActive);
		Wait(1);
		Assert.False(mm.connectingMenu.gameObject.activeSelf);
		Assert.Equal(MenuManager.EventType.Disabled, lastEvent);
		// The three enables are connecting, then reconnecting, then connecting again through
		// PopMenu.
		Assert.Equal(3, enabledEvents);
		Assert.Empty(Engine.Exceptions);
	}
}
