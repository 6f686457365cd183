/*
 * Tests the preferences store, the graphics options, the menu and level-loading flow and the
 * page-flipping book. Options opens the menus and clicks the options tab, and most tests work on
 * the controls found there. Preference values are read back through Game.Preferences after each UI
 * change, and screen, quality and application settings are checked right after each dropdown,
 * toggle or text field is changed.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStub;
using Xunit;

/// <summary>Jobs 9 to 12: preferences, graphics options, menus and levels, the book.</summary>
public class MenuTests : GameTest
{
    static MenuController Menu => Find<MenuController>("MenuController");

    void Options()
    {
        Game.LoadMenus();
        UIHost.Click(Find<Transform>("OptionsTab").gameObject);
        Step();
    }

    [Fact]
    public void Preferences_read_typed_defaults_and_the_components_follow_other_senders()
    {
        var prefs = Game.Preferences;
        // Each typed Get returns its default, and an unsupported type such as double throws
        // NotSupportedException.
        Assert.Equal((0.8f, true, "Player", 1), (prefs.Get<float>("MouseSensitivity"), prefs.Get<bool>("CrouchToggle"), prefs.Get<string>("PlayerName"), prefs.Get<int>("Difficulty")));
        Assert.Throws<NotSupportedException>(() => prefs.Get<double>("MouseSensitivity"));
        prefs.SetFloat("MouseSensitivity", 0.8f, null);

        Options();
        var slider = Find<Slider>("MouseSensitivity");
        var preference = slider.GetComponent<FloatPreference>();
        int calls = 0;
        preference.OnPreferenceChanged.AddListener(_ => calls++);
        Assert.Equal(0.8f, slider.value);
        // A change made by the slider itself writes the preference but does not raise its own
        // component's event. A SetFloat from another sender moves the slider and raises the event
        // once.
        slider.value = 2;
        Assert.Equal((2f, 0), (prefs.GetFloat("MouseSensitivity"), calls));
        prefs.SetFloat("MouseSensitivity", 3, null);
        Assert.Equal((3f, 1), (slider.value, calls));

        Find<Toggle>("CrouchToggle").isOn = false;
        UIHost.Type(Find<TMP_InputField>("PlayerName"), "Ada");
        Find<TMP_Dropdown>("Difficulty").value = 2;
        Assert.Equal((false, "Ada", 2), (prefs.GetBool("CrouchToggle"), prefs.GetString("PlayerName"), prefs.GetInt("Difficulty")));
    }

    [Fact]
    public void ValidatePrefs_restores_the_defaults_on_the_first_start_only()
    {
        var prefs = Game.Preferences;
        // The first ValidatePrefs replaces the stored 2 with the default 0.8. Later calls keep
        // what is stored until LoadDefaultPrefs forces the defaults back.
        PlayerPrefs.SetFloat("MouseSensitivity", 2);
        prefs.ValidatePrefs();
        Assert.Equal(0.8f, prefs.GetFloat("MouseSensitivity"));
        PlayerPrefs.SetFloat("MouseSensitivity", 2);
        prefs.ValidatePrefs();
        Assert.Equal(2, prefs.GetFloat("MouseSensitivity"));
        prefs.LoadDefaultPrefs();
        Assert.Equal(0.8f, prefs.GetFloat("MouseSensitivity"));
    }

    [Fact]
    public void Graphics_options_change_the_screen_settings()
    {
        Options();
        var (resolution, rate) = (Find<TMP_Dropdown>("Resolution"), Find<TMP_Dropdown>("RefreshRate"));
        Assert.Equal(new[] { "1280x720", "1920x1080", "2560x1440" }, resolution.options.Select(o => o.text));
        Assert.Equal(new[] { "60 hz", "144 hz" }, rate.options.Select(o => o.text));
        // The defaults are 1920x1080 at 60 hz. Picking 144 hz applies it at once. Switching to
        // 1280x720 leaves only 60 hz in the rate list and applies 60Hz.
        Assert.Equal((1, 0), (resolution.value, rate.value));
        rate.value = 1;
        Assert.Equal("1920 x 1080 @ 144Hz", Screen.currentResolution.ToString());
        resolution.value = 0;
        Assert.Equal("1280 x 720 @ 60Hz", Screen.currentResolution.ToString());
        Assert.Equal(new[] { "60 hz" }, rate.options.Select(o => o.text));

        // Option 3 of the fullscreen list is windowed mode.
        Find<TMP_Dropdown>("Fullscreen").value = 3;
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);

        var (vsync, framerate) = (Find<Toggle>("VSync"), Find<TMP_InputField>("Framerate"));
        Assert.True(vsync.isOn);
        // While VSync is on, the framerate field refuses input. Turning it off sets vSyncCount to
        // 0 after a step.
        Assert.False(UIHost.Type(framerate, "120"));
        vsync.isOn = false;
        Step();
        Assert.Equal(0, QualitySettings.vSyncCount);
        UIHost.Type(framerate, "120");
        Assert.Equal(120, Application.targetFrameRate);
        // Typing 3 leaves the frame rate uncapped at -1 and shows 0 in the field.
        UIHost.Type(framerate, "3");
        Assert.Equal((-1, "0"), (Application.targetFrameRate, framerate.text));
    }

    [Fact]
    public void The_menus_load_a_level_after_continue_and_quit_back_to_the_main_menu()
    {
        Game.LoadMenus();
        Step();
        // Opening one menu hides the others, and backspace returns to the first one.
        Menu.OpenMenu(Menu.Menus[2]);
        Assert.Equal(new[] { false, false, true }, Menu.Menus.Select(m => m.activeSelf));
        Hold("<Keyboard>/backspace");
        Assert.Equal(new[] { true, false, false }, Menu.Menus.Select(m => m.activeSelf));

        var loading = Menu.LoadLevelMenu;
        int loadable = 0;
        loading.OnLevelLoadable.AddListener(() => loadable++);
        // The level loads in the background: after 10 frames it reports Loaded with the bar above
        // 0.9, yet there is still just one scene until Continue is clicked.
        Menu.LoadLevel(0);
        Assert.Equal("Loading Level1 - The Quarry", loading.CurrentlyLoading.text);
        Assert.Equal("Loading level...", loading.LoadingStageInfo.text);
        Step(10);
        Assert.Equal("Loaded", loading.LoadingStageInfo.text);
        Assert.True(loadable > 0);
        Assert.True(loading.ProgressBar.normalizedValue > 0.9f);
        Assert.Equal(1, SceneManager.sceneCount);

        UIHost.Click(Find<Transform>("ContinueButton").gameObject);
        Step(3);
        // Continue adds the player and level scenes, makes the level active and creates the
        // player.
        Assert.Equal(new[] { "MainMenu", "Player", "Level1" }, Enumerable.Range(0, 3).Select(i => SceneManager.GetSceneAt(i).name));
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        Assert.True(PlayerController.Instance != null);

        // Quitting unloads everything but the main menu and removes the player.
        Menu.QuitToMainMenu();
        Assert.Equal("MainMenu", Assert.Single(Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)));
        Assert.True(PlayerController.Instance == null);
    }

    [Fact]
    public void The_book_flips_to_a_clicked_tab_and_lifts_pages_on_hover()
    {
        Game.LoadMenus();
        Step();
        var book = Find<PageController>("Book");
        var tabs = new[] { "MainMenuTab", "OptionsTab", "LevelSelectTab" }.Select(Find<Button3D>).ToArray();
        // The page camera has rendered three times, one for each page.
        Assert.Equal(3, book.PageCamera.RenderCount);
        // The tabs link left and right in order, and nothing lies left of the first tab.
        Assert.Same(tabs[1], tabs[0].FindSelectableOnRight());
        Assert.Same(tabs[1], tabs[2].FindSelectableOnLeft());
        Assert.Null(tabs[0].FindSelectableOnLeft());

        // Hovering over the last tab lifts the pages in front of it, the nearer page more. Leaving
        // lets them fall back to 0.
        UIHost.Enter(tabs[2].gameObject);
        Step(20);
        Assert.True(book.Pages[0].CurrentFlip > book.Pages[1].CurrentFlip && book.Pages[1].CurrentFlip > 0);
        UIHost.Exit(tabs[2].gameObject);
        Step(200);
        Assert.Equal(0, book.Pages[0].CurrentFlip, 1);

        // A click flips the first two pages fully, activates only the third page's UI and drives
        // the animator's Flip value to 1.
        UIHost.Click(tabs[2].gameObject);
        Step(300);
        Assert.Same(book.Pages[2], book.ActivePage);
        Assert.Equal(new[] { false, false, true }, book.Pages.Select(p => p.PageUIObject.gameObject.activeSelf));
        Assert.Equal(new[] { 1f, 1f, 0f }, book.Pages.Select(p => (float)Math.Round(p.CurrentFlip, 1)));
        Assert.Equal(1, book.Pages[0].Animator.GetFloat("Flip"), 1);
    }
}
