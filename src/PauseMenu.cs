/*
 * Toggles the menu when the open-menu action completes. Every frame it unlocks the cursor and
 * turns the global player state off while the menu is open, and locks the cursor and turns the
 * state on while the menu is closed.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    public InputProvider Provider;
    [ActionReference(nameof(Provider))]
    public string OpenMenuAction;

    public GameObject Menu;
    public GameObject BaseOptionsMenu;

    void Update()
    {
        if (Provider != null && Provider.GetAction(OpenMenuAction).WasCompletedThisFrame())
        {
            Menu.SetActive(!Menu.activeSelf);
        }

        Cursor.lockState = Menu.activeSelf ? CursorLockMode.None : CursorLockMode.Locked;
        PlayerProxy.GlobalPlayerState = !Menu.activeSelf;
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
