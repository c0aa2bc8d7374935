/*
 * Drives PopupManager in a freshly loaded Title scene through the engine host. Each test starts a
 * new player, opens popups through Open<T> and advances frames with Step or Run. It then checks
 * whether popups are active, the dic_Popup and openPopups bookkeeping, and the BoxCollider guard
 * under the manager. It also checks the Escape key against disableEscapeKey and the popup that a
 * logged error raises.
 */
using System;
using UnityEngine;
using Xunit;

// PopupManager as the Title scene holds it: open and close, the guard, the back key, logged errors.
public class PopupManagerTests
{
	/// <summary>
	/// Each test starts here: a new player's data folder and an emptied engine, then the Title
	/// scene loaded and run for half a second of engine time, so the scene's startup has finished
	/// before the manager is returned.
	/// </summary>
	private static PopupManager StartTitle()
	{
		TestGame.NewPlayer();
		EngineHost.LoadScene("Title");
		EngineHost.Run(0.5f);
		return Singleton<PopupManager>.instance;
	}

	private static bool GuardUp()
	{
		return TestGame.Find<BoxCollider>("PopupManager/BoxCollider").enabled;
	}

	[Fact]
	public void SystemPopupOpensOnceAndClosesOnOk()
	{
		PopupManager manager = StartTitle();
		Assert.Same(manager, PopupManager.instance);
		Assert.StartsWith("ver ", TestGame.Find<UILabel>("UI Root/Title/Version").text);

		GameObject okFrom = null;
		PopupSystem popup = manager.Open<PopupSystem>();
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, go => okFrom = go);
		popup.SetSystemText("POP_GUESTLOGIN_ING");
		EngineHost.Step();

		Assert.True(popup.gameObject.activeSelf);
		Assert.Same(popup.gameObject, manager.dic_Popup["PopupSystem"]);
		// Opening a type that is already open hands back the same instance instead of another
		// clone.
		Assert.Same(popup, manager.Open<PopupSystem>());
		Assert.True(GuardUp());

		popup.OnClickOk();
		EngineHost.Step();

		Assert.Same(popup.gameObject, okFrom);
		Assert.False(popup.gameObject.activeSelf);
		Assert.DoesNotContain(popup.gameObject, manager.openPopups);
	}

	[Fact]
	public void BackKeyClosesTheTopPopupThroughItsCloseAction()
	{
		PopupManager manager = StartTitle();
		manager.disableEscapeKey = 0;    // as once the intro is over
		bool closed = false, ok = false;
		PopupSystem popup = manager.Open<PopupSystem>();
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, () => closed = true, go => ok = true);

		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step();

		Assert.True(closed);
		Assert.False(ok);
		Assert.False(popup.gameObject.activeSelf);
		Assert.DoesNotContain(popup.gameObject, manager.openPopups);
	}

	[Fact]
	public void BackKeyIsIgnoredWhileDisabled()
	{
		PopupManager manager = StartTitle();
		PopupSystem popup = manager.Open<PopupSystem>();
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK);

		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step();

		// The Title scene leaves this value above zero unless a test sets it to 0, so Escape
		// reaches no popup here.
		Assert.True(manager.disableEscapeKey > 0);
		Assert.True(popup.gameObject.activeSelf);
	}

	[Fact]
	public void LoggedErrorOpensTheSystemPopupThatQuits()
	{
		PopupManager manager = StartTitle();
		Debug.LogError("broken data");
		EngineHost.Step();

		PopupSystem popup = manager.FindOpenPopup<PopupSystem>();
		Assert.NotNull(popup);
		popup.OnClickOk();
		EngineHost.Step();
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void TimedSystemPopupClosesByItself()
	{
		PopupManager manager = StartTitle();
		PopupSystem popup = manager.Open<PopupSystem>();
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3f);

		EngineHost.Run(1f);
		Assert.True(popup.gameObject.activeSelf);
		EngineHost.Run(3f);
		Assert.False(popup.gameObject.activeSelf);
	}
}
