/*
 * Keeps a single persistent manager that switches the front-end menus and gates the app behind a
 * terms dialog. On start it counts app opens, then shows the terms dialog until agreement is
 * stored, after which it opens the tutorial panels or the start menu. OpenMenu opens the one menu
 * whose type matches and closes every other, while CloseAllMenus hides them all and turns off the
 * menu camera, light and music.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using VoxelBusters.NativePlugins.UI;

public class MenusManager : MonoBehaviour
{
	#region SerializeFields
	[SerializeField]Camera menuCamera;
	#endregion

	#region Fields
	private static MenusManager instance;

	/// <summary>
	/// COUNT means no menu is open, so the first OpenMenu always switches.
	/// </summary>
	private MenuType curMenu = MenuType.COUNT;
	public Menu[] menus = new Menu[7];

	public GameObject menuLight;

	public static MenuType lastMenu = MenuType.COUNT;

	[SerializeField]GameObject matchmakingPanelObj;

	/// <summary>
	/// Set by the Prepare methods and read by TransitionFromStartMenu; CHARACTER until changed.
	/// </summary>
	private MenuType transitionMenuType = MenuType.CHARACTER;

	/// <summary>
	/// Prevents a second dialog while one is pending; cleared when any button is pressed.
	/// </summary>
	private bool showingTOS = false;
	#endregion

	#region Methods
	void Awake()
	{
		// The object survives scene loads, and Instance() returns it.
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	void Start()
	{
		Dictionary<string, object> attributes = new Dictionary<string, object> { { "numOpens", PlayerPrefs.GetInt ("numOpens", 0) } };
		AnalyticsManager.CustomEvent ("OpenedApplication", attributes);

		// The event above reports the open count from before this increment.
		PlayerPrefs.SetInt ("numOpens", PlayerPrefs.GetInt ("numOpens", 0) + 1);
		PlayerPrefs.Save ();

		// Until agreement is stored the dialog reappears, also whenever the app regains focus.
		if (!PlayerPrefs.HasKey ("agreedToTOS")) {
			StartCoroutine (ShowTOS (0.5f));
		} else {
			AgreedToTos ();
		}
	}

	#region IEnumerators
	private IEnumerator ShowTOS(float secs) {
		if (!showingTOS) {
			showingTOS = true;
			yield return new WaitForSeconds (secs);
			var buttonArray = new string[3] { Localizer.String ("gr_337"), Localizer.String ("gr_338"), Localizer.String ("gr_428") };
			NPBinding.UI.ShowAlertDialogWithMultipleButtons (Localizer.String ("gr_427"),  
				Localizer.String ("gr_429", false, Localizer.String ("gr_428")), 
				buttonArray, OnButtonPressed);
		}
	}
	#endregion

	private void OnButtonPressed(string buttonPressed) {
		// Buttons are matched by their localized labels; the first two open web pages without
		// recording agreement, and any other label counts as agreeing.
		if (buttonPressed == Localizer.String ("gr_337")) {
			Application.OpenURL ("https://www.studio.example/about/termsofservice");
		} else if (buttonPressed == Localizer.String ("gr_338")) {
			Application.OpenURL ("https://www.studio.example/about/privacy");
		} else {
			PlayerPrefs.SetInt ("agreedToTOS", 1);
			GameController.Save ();
			AnalyticsManager.CustomEvent ("AgreedToTOS");

			AgreedToTos ();
		}
		// Cleared on every button, so a link press leaves agreement unset and the next focus gain
		// shows the dialog again.
		showingTOS = false;
	}

	private void OnApplicationFocus(bool hasFocus) {
		if (hasFocus && !PlayerPrefs.HasKey ("agreedToTOS")) {
			StartCoroutine (ShowTOS (0.5f));
		}
	}

	private void AgreedToTos() {
		// New players see the tutorial panels before the start menu.
		if (!PlayerPrefs.HasKey ("SawTutorialPanels")) {
			TutorialPanels.Instance ().OpenTutorialPanels ();
		} else {
			OpenMenu (MenuType.START);
		}
	}

	public static MenusManager Instance()
	{
		return instance;
	}

	/// <summary>
	/// The camera and the menu music are turned back on even if the menu is already current. lastMenu
	/// changes only on a real switch.
	/// </summary>
	public void OpenMenu(MenuType menuType)
	{
		SoundManager.PlayMenuMusic();
		if(!menuCamera.enabled)
		{
			menuCamera.enabled = true;
		}

		// Reopening the current menu returns early after the camera and music step, so lastMenu
		// only changes on a real switch.
		if(menuType == curMenu)
		{
			return;
		}
		else
		{
			lastMenu = curMenu;
		}

		curMenu = menuType;

		// Every menu whose type matches is opened and all others are closed.
		foreach(Menu m in menus)
		{
			if(m.menuType == menuType)
			{
				m.OpenMenu();
			}
			else
			{
				m.CloseMenu();
			}
		}

		menuLight.SetActive(true);
	}

	public void CloseAllMenus()
	{
		menuCamera.enabled = false;

		foreach(Menu m in menus)
		{
			m.CloseMenu();
		}

		// Resetting to COUNT lets the next OpenMenu run even for the menu that was last open.
		curMenu = MenuType.COUNT;

		menuLight.SetActive(false);
		SoundManager.StopMenuMusic();

		MenuArena.Instance().Hide();
	}

	public MenuType GetCurMenuType()
	{
		return curMenu;
	}

	public void PrepareCharacterMenuTransition()
	{
		transitionMenuType = MenuType.CHARACTER;
	}

	public void PrepareFriendsMenuTransition()
	{
		transitionMenuType = MenuType.FRIENDS;
	}

	public void TransitionFromStartMenu()
	{
		OpenMenu(transitionMenuType);
	}

	public void OpenMatchmakingMenu() {
		matchmakingPanelObj.SetActive(true);
	}

	#endregion
}
