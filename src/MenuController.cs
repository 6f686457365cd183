/*
 * Switches menus by deactivating every entry in Menus and then activating one. It reopens the base
 * menu when the configured exit action is pressed, and forwards level loading and quitting to
 * LoadLevelMenu, LevelManager and Application.
 */
using Eflatun.SceneReference;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuController : MonoBehaviour {
    public LevelManager LevelManager;
    public InputProvider Provider;
    [ActionReference(nameof(Provider))]
    public string ExitMenuAction;
    public GameObject BaseMenu;
    public LoadLevelMenu LoadLevelMenu;
    public GameObject[] Menus;

    public void CloseMenus() {
        // BaseMenu, or a menu passed to OpenMenu, is hidden here only if it is listed in Menus.
        foreach (GameObject menu in Menus) {
            menu.SetActive(false);
        }
    }

    public void OpenBaseMenu() {
        CloseMenus();
        BaseMenu.SetActive(true);
    }

    public void OpenMenu(GameObject menu) {
        CloseMenus();
        menu.SetActive(true);
    }

    public void LoadLevel(int level) {
        if (LoadLevelMenu == null) {
            // Without a LoadLevelMenu, the request is dropped after the warning.
            Debug.LogWarning($"No LoadLevelMenu found - cannot load level {level}");
            return;
        }

        LoadLevelMenu.gameObject.SetActive(true);
        LoadLevelMenu.LoadLevel(level);
    }

    private void Update() {
        if (Provider == null) {
            // With no provider, the component disables itself and stops receiving Update calls.
            enabled = false;
            return;
        }

        // The exit action resets to the base menu from any state, including when the base menu is
        // already open.
        if (Provider.GetAction(ExitMenuAction).WasPressedThisFrame()) {
            OpenBaseMenu();
        }
    }

    public void QuitToMainMenu() {
        LevelManager.QuitToMenu();
    }
    public void QuitGame() {
        // Application.Quit has no effect in the editor.
        Application.Quit();
    }
}
