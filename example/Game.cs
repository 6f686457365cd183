/*
 * Builds every scene of the game in code. The constructor makes one InputProvider, one
 * OptionPreferences and one LevelManager, and hooks SceneManager.sceneLoaded so that loading a
 * scene by one of the three paths calls its builder. Each builder makes an inactive root, hangs
 * objects under it with Make, Box and Button, and links their fields and UnityEvents to those
 * three shared assets. LoadPlay and LoadMenus start the loads, and Find lets the driver program
 * reach built objects by name.
 */
using System;
using System.IO;
using System.Linq;
using Eflatun.SceneReference;
using KinematicCharacterController;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStub;

/// <summary>
/// The game's assets and scenes, built in code the way Unity would load them: each object is wired
/// while its scene root is inactive, then the root is activated, so Awake and OnEnable see their
/// references. A scene is filled when the SceneManager reports it loaded.
/// </summary>
public class Game
{
    /// <summary>
    /// These paths are also the keys that the sceneLoaded handler compares with scene.path, so a
    /// scene loaded under any other path gets no objects.
    /// </summary>
    public const string MainMenuScene = "Assets/Scenes/MainMenu.unity", PlayerScene = "Assets/Scenes/Player.unity", Level1Scene = "Assets/Scenes/Level1.unity";

    /// <summary>
    /// Each builder hands these same instances to its components, so every loaded scene reads one
    /// provider, one preference set and one level list.
    /// </summary>
    public readonly InputProvider Provider;
    public readonly OptionPreferences Preferences;
    public readonly LevelManager Levels;

    public Game()
    {
        Provider = ScriptableObject.CreateInstance<InputProvider>();
        // The actions file is read from beside the executable; ReadAllText throws if it is
        // missing, so no Game can be built without it.
        Provider.InputActions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));
        // A plain binding's icon has a single image whose lookup text is empty.
        Provider.DefaultIcon = IconPrefab("PromptIcon", "");
        // The horizontal and vertical axis composites share one prefab, since both have the same
        // two parts.
        Provider.AxisCompositeIcon = Provider.VerticalAxisCompositeIcon = IconPrefab("AxisPromptIcon", "negative", "positive");
        Provider.Vector2CompositeIcon = IconPrefab("Vector2PromptIcon", "up", "down", "left", "right");
        Provider.Vector3CompositeIcon = IconPrefab("Vector3PromptIcon", "up", "down", "left", "right", "forward", "backward");
        Provider.OneModifierIcon = IconPrefab("OneModifierPromptIcon", "modifier", "binding");
        Provider.TwoModifierIcon = IconPrefab("TwoModifierPromptIcon", "modifier1", "modifier2", "binding");
        // The editor fills the icon layouts from the device layouts; the art is a blank sprite per control.
        Engine.Validate(Provider);
        // Each mapping gets its own textureless 32 by 32 sprite named layout and path, so a
        // Keyboard layout's space mapping would be named Keyboard/space and each control's sprite
        // can be told apart.
        foreach (var layout in Provider.IconLayouts)
            for (int i = 0; i < layout.Mappings.Length; i++)
            {
                layout.Mappings[i].Icon = Sprite.Create(null, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
                layout.Mappings[i].Icon.name = layout.Layout + "/" + layout.Mappings[i].Path;
            }

        Preferences = ScriptableObject.CreateInstance<OptionPreferences>();
        Preferences.InputProvider = Provider;
        // Each Name here is the PreferenceName that the preference components in BuildPlayer and
        // BuildMenus look up.
        Preferences.Preferences = new[]
        {
            new OptionPreferences.Preference { Name = "MouseSensitivity", Type = OptionPreferences.PreferenceType.Float, FloatValue = 0.8f },
            new OptionPreferences.Preference { Name = "CrouchToggle", Type = OptionPreferences.PreferenceType.Boolean, BoolValue = true },
            new OptionPreferences.Preference { Name = "PlayerName", Type = OptionPreferences.PreferenceType.String, StringValue = "Player" },
            new OptionPreferences.Preference { Name = "Difficulty", Type = OptionPreferences.PreferenceType.Integer, IntValue = 1 },
        };

        Levels = ScriptableObject.CreateInstance<LevelManager>();
        Levels.MainMenuScene = SceneReference.FromScenePath(MainMenuScene);
        Levels.PlayerScene = SceneReference.FromScenePath(PlayerScene);
        // There is only one level, so index 0 is the one that the Level1Button and the loading
        // screen's level list use.
        Levels.Levels = new[] { new LevelManager.LevelInfo { Scene = SceneReference.FromScenePath(Level1Scene), Nickname = "The Quarry" } };

        // Because building happens in this callback, a scene gets fresh objects every time it is
        // loaded, not just the first time.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            // A scene whose path matches none of the three builds nothing.
            if (scene.path == MainMenuScene) BuildMenus();
            else if (scene.path == PlayerScene) BuildPlayer();
            else if (scene.path == Level1Scene) BuildLevel();
        };
    }

    /// <summary>The play scene: the level with the player beside it.</summary>
    public void LoadPlay()
    {
        // The single load replaces whatever was open, such as the menus; the player is added
        // afterwards, because loading it first would let this single load unload it again.
        SceneManager.LoadScene(Level1Scene);
        SceneManager.LoadScene(PlayerScene, LoadSceneMode.Additive);
    }

    public void LoadMenus() => SceneManager.LoadScene(MainMenuScene);

    /// <summary>
    /// First throws when no transform has the name; if several share it, the first one found wins,
    /// and GetComponent gives the component of type T on that object.
    /// </summary>
    public static T Find<T>(string name) => Engine.FindAll<Transform>(true).First(t => t.name == name).GetComponent<T>();

    /// <summary>
    /// Builds a prompt icon prefab with a label, a hold-fill image and one image per part, each
    /// image's LookupText set to its part name; IconPrefab("AxisPromptIcon", "negative",
    /// "positive") makes the images "Image negative" and "Image positive".
    /// </summary>
    static PromptIcon IconPrefab(string name, params string[] parts)
    {
        var root = GameObject.CreatePrefab(name, typeof(RectTransform));
        var icon = root.AddComponent<PromptIcon>();
        icon.Label = Make<TextMeshProUGUI>("Label", root.transform);
        icon.HoldFill = Make<Image>("HoldFill", root.transform);
        // Starts at zero fill.
        icon.HoldFill.fillAmount = 0;
        // The images start out of range: only entering a button's interactDistance, or a reminder, tints them in range.
        icon.Images = parts.Select(p => new PromptIcon.IconImage { LookupText = p, ImageReference = Make<Image>("Image " + p, root.transform) }).ToArray();
        foreach (var image in icon.Images) image.ImageReference.color = icon.OutOfRangeColor;
        return icon;
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps position local to the parent, so (0, 1.75, 0)
    /// under the player means 1.75 above it; components are added in the order given.
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 position = default, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>
    /// Adds exactly one component of type T and returns it.
    /// </summary>
    static T Make<T>(string name, Transform parent, Vector3 position = default) where T : Component => Make(name, parent, position, typeof(T)).GetComponent<T>();

    /// <summary>
    /// Every builder must end with root.SetActive(true); without it the whole scene stays inactive.
    /// </summary>
    static GameObject Root(string name)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        return root;
    }

    /// <summary>
    /// Makes a box collider of the given size and, unless T is BoxCollider itself, adds T to the
    /// same object and returns that; Box&lt;BoxCollider&gt; returns the collider, which lets Ground
    /// and LadderLedge be tagged directly.
    /// </summary>
    static T Box<T>(string name, Transform parent, Vector3 position, Vector3 size, bool trigger = false) where T : Component
    {
        var box = Make<BoxCollider>(name, parent, position);
        box.size = size;
        box.isTrigger = trigger;
        // The cast goes through Component because C# cannot convert BoxCollider straight to an
        // open type parameter.
        return typeof(T) == typeof(BoxCollider) ? (T)(Component)box : box.gameObject.AddComponent<T>();
    }

    static void Wire(UnityEvent e, UnityAction call) => e.AddListener(call);

    /// <summary>A menu's 3D button, with the collider that its navigation starts from: a trigger, so the player never stands on it.</summary>
    static Button3D Button(string name, Transform parent, float y) => Box<Button3D>(name, parent, new Vector3(0, y, 0), new Vector3(0.4f, 0.1f, 0.05f), true);

    /// <summary>
    /// Builds the player, HUD, pause menu, interaction and debug tools under PlayerRoot. The camera
    /// is a child of the player at eye height 1.75, and the gun and its target point are children
    /// of the camera, so both turn with the view.
    /// </summary>
    void BuildPlayer()
    {
        var root = Root("PlayerRoot");
        var player = Make("Player", root.transform);
        var motor = player.AddComponent<KinematicCharacterMotor>();
        // A radius of 0.5, a height of 2 and a y offset of 1 put the capsule from the player's
        // origin at the feet up to 2 units.
        motor.SetCapsuleDimensions(0.5f, 2, 1);
        var movement = player.AddComponent<PlayerMovementController>();
        var look = player.AddComponent<CameraController>();
        var camera = Make<Camera>("Camera", player.transform, new Vector3(0, 1.75f, 0));
        // The MainCamera tag is what Camera.main looks for.
        camera.tag = "MainCamera";
        var gunTarget = Make("GunTarget", camera.transform, new Vector3(0.3f, -0.3f, 0.5f));
        // The gun starts at its target's local position, so there is no offset at first.
        var gun = Make<TetherGun>("Gun", camera.transform, gunTarget.transform.localPosition);
        movement.Camera = look.Camera = camera.transform;
        movement.Motor = motor;
        // All three read input through the one shared provider, by the action names set below.
        movement.Provider = look.Provider = gun.Provider = Provider;
        (movement.MoveInputAction, movement.JumpInputAction, movement.SprintInputAction, movement.CrouchInputAction) = ("Move", "Jump", "Sprint", "Crouch");
        (movement.StandingYOffset, movement.CrouchYOffset) = (1, 0.5f);
        look.LookInputAction = "Look";
        (look.BobSpeed, look.BobStrength, look.LeanDamping) = (10, new Vector2(0.05f, 0.05f), 0.1f);
        var gunBob = player.AddComponent<GunBob>();
        (gunBob.Gun, gunBob.TargetGunPosition) = (gun.transform, gunTarget.transform);
        (gunBob.IdleBobSpeed, gunBob.IdleBobStrength, gunBob.BobSpeed, gunBob.BobStrength, gunBob.TurnDamping) = (1, 0.1f, 8, new Vector2(0.02f, 0.02f), 0.1f);
        var footsteps = player.AddComponent<FootstepController>();
        footsteps.Movement = movement;
        footsteps.FootstepSeparation = 1.5f;
        // Only surfaces tagged Concrete have a step sound; BuildLevel tags both the ground and the
        // ladder ledge that way.
        footsteps.Footsteps = new[] { new FootstepController.FootstepPair { Tag = "Concrete", Resource = new AudioClip { name = "ConcreteStep" } } };
        (gun.TetherAction, gun.GrabAction, gun.Camera) = ("Tether", "Grab", camera.transform);
        // Each player build makes a fresh tether prefab for the gun.
        gun.TetherPrefab = TetherPrefab();
        var controller = player.AddComponent<PlayerController>();
        (controller.Movement, controller.Camera, controller.Gun) = (movement, look, gun);

        var proxy = Make<PlayerProxy>("PlayerProxy", root.transform);
        proxy.PlayerActiveState = proxy.HasActiveGun = proxy.GunCanGrab = proxy.GunCanTether = true;

        var hud = Make<Canvas>("HUD", root.transform).transform;
        var pause = Make<PauseMenu>("PauseMenu", root.transform);
        (pause.Provider, pause.OpenMenuAction) = (Provider, "Pause");
        // One panel serves as both the menu and the base options menu; it starts hidden.
        pause.Menu = pause.BaseOptionsMenu = Make("PauseMenuPanel", hud);
        pause.Menu.SetActive(false);
        // Quit to menu sits at y 0 and Quit 0.2 below it on the pause panel.
        Wire(Button("QuitToMenuButton", pause.Menu.transform, 0).OnClick, Levels.QuitToMenu);
        Wire(Button("QuitButton", pause.Menu.transform, -0.2f).OnClick, pause.QuitGame);

        var interaction = Make<InteractionController>("Interaction", root.transform);
        (interaction.ControlCamera, interaction.RootTransform) = (camera, hud);
        var debug = Make<InteractionDebugMenu>("InteractionDebugMenu", root.transform);
        debug.Controller = interaction;
        debug.DebugPanel = Make("DebugPanel", hud);
        debug.DebugPanel.SetActive(false);
        debug.DebugText = Make<TextMeshProUGUI>("DebugText", debug.DebugPanel.transform);
        debug.DebugPointIconPrefab = GameObject.CreatePrefab("DebugPoint", typeof(Image)).GetComponent<Image>();
        // F3 is bound here directly rather than taken from the provider, so it is not in the
        // actions file and cannot be remapped there.
        debug.DebugToggleAction = new InputAction("Debug", InputActionType.Button, "<Keyboard>/f3");

        // Preferences are validated as the scene starts, and the player follows them.
        Startup(root.transform);
        var sensitivity = Make<FloatPreference>("MouseSensitivityPreference", root.transform);
        (sensitivity.Preferences, sensitivity.PreferenceName) = (Preferences, "MouseSensitivity");
        // Keeps the live look sensitivity following the stored option, which the menus scene's
        // slider writes.
        sensitivity.OnPreferenceChanged.AddListener(v => look.MouseSensitivity = v);
        var crouch = Make<BoolPreference>("CrouchTogglePreference", root.transform);
        (crouch.Preferences, crouch.PreferenceName) = (Preferences, "CrouchToggle");
        crouch.OnPreferenceChanged.AddListener(v => movement.IsCrouchToggle = v);
        // Every listener must be added before this line.
        root.SetActive(true);
    }

    /// <summary>
    /// The tether's two ends are the children EndA and EndB; the arc effect uses each end both as
    /// an endpoint and as that end's control point.
    /// </summary>
    Tether TetherPrefab()
    {
        var prefab = GameObject.CreatePrefab("Tether");
        var tether = prefab.AddComponent<Tether>();
        tether.TetherAPosition = Make("EndA", prefab.transform).transform;
        tether.TetherBPosition = Make("EndB", prefab.transform).transform;
        var arc = prefab.AddComponent<ArcEffectController>();
        (arc.PositionA, arc.PositionB, arc.ControlA, arc.ControlB) = (tether.TetherAPosition, tether.TetherBPosition, tether.TetherAPosition, tether.TetherBPosition);
        (arc.ControlAnimationSpeed, arc.ControlAnimationDistance, arc.ControlAAnimation, arc.ControlBAnimation) = (1, 0.5f, 0.5f, 0.5f);
        return tether;
    }

    void BuildLevel()
    {
        var root = Root("Level");
        // A 40 by 1 by 40 box centered half a unit down puts its top face at y 0, where the player
        // stands.
        Box<BoxCollider>("Ground", root.transform, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40)).tag = "Concrete";

        // CrateA at x 2 is the source relay and CrateB at x -2 is not; each unit cube rests on the
        // ground at y 0.5, and its hook 0.5 up marks its top face as the only fixed tether point.
        foreach (var (name, x, source) in new[] { ("CrateA", 2f, true), ("CrateB", -2f, false) })
        {
            var relay = Box<RelayTetherable>(name, root.transform, new Vector3(x, 0.5f, 5), Vector3.one);
            relay.IsSourceRelay = source;
            relay.Tetherable.FixedTetherPositions = new[] { Make(name + "Hook", relay.transform, new Vector3(0, 0.5f, 0)).transform };
        }

        var winch = Make<WinchController>("Winch", root.transform);
        // The hook and its start share the point (6, 0, 8) and the end is 3 above it, so the hook
        // begins at the bottom of a 3 unit travel.
        winch.WinchPoint = Make("WinchHook", winch.transform, new Vector3(6, 0, 8)).transform;
        winch.WinchStart = Make("WinchStart", winch.transform, new Vector3(6, 0, 8)).transform;
        winch.WinchEnd = Make("WinchEnd", winch.transform, new Vector3(6, 3, 8)).transform;
        (winch.WinchSpeed, winch.Mode, winch.ReturnGravity) = (1, WinchController.WinchMode.Physical, 2);
        // The button sits at 1.75, the camera's eye height, 2 units ahead of the start.
        var button = Box<ColliderButton>("WinchButton", root.transform, new Vector3(0, 1.75f, 2), new Vector3(0.4f, 0.4f, 0.2f));
        (button.Provider, button.InputAction, button.PromptText, button.inputDuration) = (Provider, "Interact", "Raise the winch", 0.5f);
        // Holding the action raises the winch on every held frame, while a press runs
        // UpdateToggle.
        Wire(button.OnHold, winch.Raise);
        Wire(button.OnInteract, winch.UpdateToggle);

        // Both reminders use the same 4 by 3 by 4 trigger around the spawn point; the jump
        // reminder names the move reminder as its PreviousPrompt.
        var move = Box<InputReminder>("MoveReminder", root.transform, new Vector3(0, 1, 0), new Vector3(4, 3, 4), true);
        (move.Provider, move.InputAction, move.PromptText, move.PromptIsVector2, move.PromptPressTime, move.PromptWaitTime, move.PromptDissapearTime, move.SinglePrompt) =
            (Provider, "Move", "Move", true, 0.15f, 0.1f, 5, true);
        var jump = Box<InputReminder>("JumpReminder", root.transform, new Vector3(0, 1, 0), new Vector3(4, 3, 4), true);
        (jump.Provider, jump.InputAction, jump.PromptText, jump.PreviousPrompt, jump.PromptPressTime, jump.PromptWaitTime, jump.PromptDissapearTime, jump.SinglePrompt) =
            (Provider, "Jump", "Jump", move, 0.01f, 0.1f, 5, true);

        // The 4 unit tall ladder at y 2 spans from the ground up to y 4; its bottom point is in
        // front of it at z 2.5.
        var ladder = Box<Ladder>("Ladder", root.transform, new Vector3(-4, 2, 3), new Vector3(1, 4, 0.2f));
        ladder.Bottom = Make("LadderBottom", root.transform, new Vector3(-4, 0, 2.5f)).transform;
        // The ledge below is centered at 3.5 with a height of 1, so its top is at y 4; the top
        // point at 4.001 sits just above that surface.
        ladder.Top = Make("LadderTop", root.transform, new Vector3(-4, 4.001f, 3.8f)).transform;
        Box<BoxCollider>("LadderLedge", root.transform, new Vector3(-4, 3.5f, 4.2f), new Vector3(2, 1, 2)).tag = "Concrete";

        // Gravity is off, so the platform floats at y 1 until something pushes it.
        var platform = Box<RigidbodyPlatform>("Platform", root.transform, new Vector3(5, 1, -3), new Vector3(2, 0.2f, 2));
        (platform.Body.useGravity, platform.Body.mass) = (false, 10);
        root.SetActive(true);
    }

    /// <summary>
    /// Builds the menus as a book of three pages, each with a UI panel on the shared canvas and a
    /// 3D tab that opens it; the Options page holds the preference controls, display settings and a
    /// jump remapper, and a hidden loading screen takes over level loading.
    /// </summary>
    void BuildMenus()
    {
        var root = Root("Menus");
        Startup(root.transform);
        var canvas = Make<Canvas>("Canvas", root.transform).transform;
        var menu = Make<MenuController>("MenuController", root.transform);
        (menu.LevelManager, menu.Provider, menu.ExitMenuAction) = (Levels, Provider, "ExitMenu");

        // The book is set 50 units back, with its page camera 2 units behind it rendering into a
        // 512 by 512 texture with a 24 bit depth buffer.
        var book = Make<PageController>("Book", root.transform, new Vector3(0, 0, -50));
        book.PageCamera = Make<Camera>("PageCamera", book.transform, new Vector3(0, 0, -2));
        book.PageCamera.targetTexture = new RenderTexture(512, 512, 24);
        book.PageCanvas = canvas.GetComponent<Canvas>();
        // Select is lazy, so the ToArray below is what actually builds the pages; page i is set
        // 0.01 * i deeper and its tab sits at x 0.5 * i - 0.5, giving -0.5, 0 and 0.5.
        var panels = new[] { "MainMenu", "Options", "LevelSelect" }.Select((name, i) =>
        {
            var page = Make("Page" + i, book.transform, new Vector3(0, 0, i * 0.01f), typeof(Page)).GetComponent<Page>();
            page.FlipTime = "Flip";
            page.PageUIObject = Make(name, canvas, default, typeof(RectTransform)).GetComponent<RectTransform>();
            // Only the first panel, MainMenu, starts visible.
            page.PageUIObject.gameObject.SetActive(i == 0);
            // Each page has a 3D tab button that opens it and lifts the pages toward it on hover.
            var tab = Box<Button3D>(name + "Tab", book.transform, new Vector3(i * 0.5f - 0.5f, 1, 0), new Vector3(0.4f, 0.2f, 0.05f));
            // Captured for each page, so each tab's listeners open and hover their own panel.
            var panel = page.PageUIObject;
            Wire(tab.OnClick, () => { menu.OpenMenu(panel.gameObject); book.SetPage(panel); });
            Wire(tab.HoverEvent.OnHoverEnter, () => book.HoverPage(panel));
            Wire(tab.HoverEvent.OnHoverExit, book.ClearHover);
            return panel.gameObject;
        }).ToArray();
        (menu.BaseMenu, menu.Menus) = (panels[0], panels);

        var options = panels[1].transform;
        var sensitivity = Make<Slider>("MouseSensitivity", options);
        // The slider ranges up to 5; the stored default is 0.8.
        sensitivity.maxValue = 5;
        Preference(sensitivity.gameObject.AddComponent<FloatPreference>(), "MouseSensitivity", sensitivity.SetValueWithoutNotify, sensitivity.onValueChanged);
        var crouch = Make<Toggle>("CrouchToggle", options);
        Preference(crouch.gameObject.AddComponent<BoolPreference>(), "CrouchToggle", crouch.SetIsOnWithoutNotify, crouch.onValueChanged);
        var playerName = Make<TMP_InputField>("PlayerName", options);
        // The name is stored when editing ends, not on every keystroke.
        Preference(playerName.gameObject.AddComponent<StringPreference>(), "PlayerName", playerName.SetTextWithoutNotify, playerName.onEndEdit);
        var difficulty = Make<TMP_Dropdown>("Difficulty", options);
        // Options take indices 0 to 2, so the default Difficulty of 1 shows Normal.
        difficulty.AddOptions(new[] { "Easy", "Normal", "Hard" }.ToList());
        Preference(difficulty.gameObject.AddComponent<IntPreference>(), "Difficulty", difficulty.SetValueWithoutNotify, difficulty.onValueChanged);

        var resolutions = Make<ResolutionDropdowns>("ResolutionDropdowns", options);
        resolutions.AspectDropdown = Make<TMP_Dropdown>("Resolution", options);
        resolutions.RefreshRate = Make<TMP_Dropdown>("RefreshRate", options);
        Make<FullscreenDropdown>("Fullscreen", options);
        Make<VerticalSyncToggle>("VSync", options);
        Make<FramerateField>("Framerate", options);
        var remapper = Make<InputRemapper>("JumpRemapper", options);
        (remapper.Provider, remapper.Action, remapper.Binding, remapper.IsButton) = (Provider, "Jump", 0, true);
        remapper.ActionImage = Make<Image>("JumpImage", remapper.transform);
        remapper.ActionDisplay = Make<TextMeshProUGUI>("JumpLabel", remapper.transform);
        // Apply saves the input settings and Defaults reloads the default preferences.
        Wire(Button("ApplyButton", options, 0).OnClick, Preferences.SaveInputSettings);
        Wire(Button("DefaultsButton", options, -0.2f).OnClick, Preferences.LoadDefaultPrefs);

        var loading = Make<LoadLevelMenu>("LoadingScreen", canvas);
        loading.gameObject.SetActive(false);
        (loading.Manager, loading.Levels, loading.ProgressDamping) = (Levels, new[] { Levels.Levels[0].Scene }, 0.05f);
        loading.CurrentlyLoading = Make<TextMeshProUGUI>("CurrentlyLoading", loading.transform);
        loading.LoadingStageInfo = Make<TextMeshProUGUI>("LoadingStage", loading.transform);
        loading.ProgressBar = Make<Slider>("ProgressBar", loading.transform);
        Wire(Button("ContinueButton", loading.transform, 0).OnClick, loading.FinalizeLoad);
        menu.LoadLevelMenu = loading;
        // The LevelSelect page's button loads level index 0.
        Wire(Button("Level1Button", panels[2].transform, 0).OnClick, () => menu.LoadLevel(0));
        Wire(Button("QuitButton", panels[0].transform, 0).OnClick, menu.QuitGame);
        root.SetActive(true);
    }

    /// <summary>
    /// The OnEnabled event of the BehaviorCallbacks object runs ValidatePrefs once its root is
    /// activated; each builder calls this before the root's final SetActive.
    /// </summary>
    void Startup(Transform root) => Wire(Make<BehaviorCallbacks>("Startup", root).OnEnabled, Preferences.ValidatePrefs);

    /// <summary>
    /// Links a preference to a UI control both ways: a stored change is shown through the control's
    /// no-notify setter, so displaying it does not fire the control's own change event, while a
    /// user edit raised on changed writes preference.Value.
    /// </summary>
    void Preference<T>(Preference<T> preference, string name, UnityAction<T> show, UnityEvent<T> changed)
    {
        (preference.Preferences, preference.PreferenceName) = (Preferences, name);
        preference.OnPreferenceChanged.AddListener(show);
        changed.AddListener(v => preference.Value = v);
    }
}
