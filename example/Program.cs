/*
 * Drives the game from standard input. Main builds a Game, loads the play scene or, with the
 * argument menus, the menus scene, and then reads one command per line. press, release and set
 * feed InputHost, while click, hover, unhover and select act on UI objects found by name. run
 * steps the engine a number of frames and prints State. The loop ends at end of input or once
 * Application.HasQuit is set, returning 0; an unknown command returns 1.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStub;

/// <summary>
/// Plays the engine's part: loads the play or the menus scene, then reads commands from standard
/// input and prints one line of what the scene shows after each run.
/// </summary>
public static class Program
{
    static Game s_game;

    public static int Main(string[] args)
    {
        // Invariant culture keeps the decimal points printed by State the same in any locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Kept in a static so that State can read the preferences.
        var game = s_game = new Game();
        // No argument, or any other first argument, loads the play scene.
        if (args.FirstOrDefault() == "menus") game.LoadMenus();
        else game.LoadPlay();

        string line;
        // The program ends as the game would once Application.Quit has been called.
        while (!Application.HasQuit && (line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so repeated spaces do not count as words; blank lines and
            // lines starting with # are skipped.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            // A missing word or a number that does not parse throws, which ends the program.
            float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            switch (words[0])
            {
                case "press": InputHost.Press(words[1]); break;
                case "release": InputHost.Release(words[1]); break;
                // Four or more words set a 2D value, as in set X 0 1; three set a single float.
                case "set" when words.Length > 3: InputHost.Set(words[1], new Vector2(Number(2), Number(3))); break;
                case "set": InputHost.Set(words[1], Number(2)); break;
                case "click": UIHost.Click(Named(words[1])); break;
                case "hover": UIHost.Enter(Named(words[1])); break;
                case "unhover": UIHost.Exit(Named(words[1])); break;
                // Every word after the name is rejoined, so typed text can contain spaces.
                case "select": Select(Named(words[1]), string.Join(' ', words.Skip(2))); break;
                case "run":
                    Engine.Step(int.Parse(words[1]));
                    Console.WriteLine(State());
                    break;
                // An unknown command stops at once with exit code 1.
                default: Console.Error.WriteLine("Unknown command: " + line); return 1;
            }
        }
        return 0;
    }

    static GameObject Named(string name) => Game.Find<Transform>(name).gameObject;

    /// <summary>
    /// Tries a dropdown index, then a toggle's bool, then a slider's float, and otherwise types the
    /// text into an input field.
    /// </summary>
    static void Select(GameObject target, string value)
    {
        if (target.TryGetComponent<TMP_Dropdown>(out var dropdown)) dropdown.value = int.Parse(value);
        else if (target.TryGetComponent<Toggle>(out var toggle)) toggle.isOn = bool.Parse(value);
        else if (target.TryGetComponent<Slider>(out var slider)) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
        else UIHost.Type(target.GetComponent<TMP_InputField>(), value);
    }

    /// <summary>
    /// When there is a PlayerController instance it reports the player, interaction, winch, crates
    /// and pause menu; otherwise it reports the menus, the remapped jump binding, settings, loading
    /// screen and loaded scenes.
    /// </summary>
    static string State()
    {
        var frame = $"frame {Time.frameCount}";
        var player = PlayerController.Instance;
        if (player != null)
        {
            var motor = player.Movement.Motor;
            var look = player.Movement.Camera;
            var interaction = Game.Find<InteractionController>("Interaction");
            // Find is used directly as the selector, so each crate name maps to its Tetherable.
            var crates = new[] { "CrateA", "CrateB" }.Select(Game.Find<Tetherable>).ToArray();
            return $"{frame}: position {V(motor.TransientPosition)} velocity {V(motor.Velocity)} grounded {motor.GroundingStatus.IsStableOnGround}"
                + $" crouched {player.Movement.IsCrouched} climbing {player.Movement.OnGrabbable} yaw {player.transform.eulerAngles.y:0.#} pitch {Pitch(look):0.#}"
                + $" focus {(interaction.Target != null ? interaction.Target.name : "none")} winch {Game.Find<WinchController>("Winch").WinchPoint.position.y:0.00}"
                + $" tethers {crates[0].Tethers.Count()} crate velocities {V(crates[0].Body.linearVelocity)} {V(crates[1].Body.linearVelocity)}"
                + $" source connections {crates[1].GetComponent<RelayTetherable>().SourceConnections} pause menu {Game.Find<PauseMenu>("PauseMenu").Menu.activeSelf} cursor {Cursor.lockState}";
        }
        var menu = Game.Find<MenuController>("MenuController");
        var loading = menu.LoadLevelMenu;
        var scenes = string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
        return $"{frame}: menu {menu.Menus.FirstOrDefault(m => m.activeSelf)?.name ?? "none"} page {Game.Find<PageController>("Book").ActivePage.name}"
            + $" jump {Game.Find<TMP_Text>("JumpLabel").text}={menu.Provider.GetAction("Jump").bindings[0].effectivePath}"
            + $" sensitivity {s_game.Preferences.GetFloat("MouseSensitivity"):0.##} resolution {Screen.currentResolution} vsync {QualitySettings.vSyncCount}"
            + $" loading '{loading.CurrentlyLoading.text}' '{loading.LoadingStageInfo.text}' {loading.ProgressBar.normalizedValue:0.00} scenes {scenes}";
    }

    /// <summary>
    /// Euler x runs from 0 to 360, so a pitch of 350 is printed as -10.
    /// </summary>
    static float Pitch(Transform camera) => camera.localEulerAngles.x > 180 ? camera.localEulerAngles.x - 360 : camera.localEulerAngles.x;

    /// <summary>
    /// Two decimals per component.
    /// </summary>
    static string V(Vector3 v) => $"({v.x:0.00}, {v.y:0.00}, {v.z:0.00})";
}
