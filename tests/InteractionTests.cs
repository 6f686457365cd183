/*
 * Runs the interaction jobs through the shared game built by GameTest: the winch, focus and hold
 * prompts, reminders, the debug menu, prompt icon schemes and rebinding. Most tests load the play
 * sample with Play, which moves the player along the z axis in front of the winch button so
 * distance alone decides whether a press is in range. The winch mode test instead builds bare
 * winches with Winch and drives them frame by frame with Raise. The remapping tests open the
 * options page through ClickRemapper and then feed keys through the input host.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStub;
using Xunit;

/// <summary>Jobs 6, 7 and 8: the winch, interaction and prompts, input icons and remapping.</summary>
public class InteractionTests : GameTest
{
    static InteractionController Interaction => Find<InteractionController>("Interaction");
    static ColliderButton Button => Find<ColliderButton>("WinchButton");
    /// <summary>
    /// SingleOrDefault gives null once the prompt has been removed, so the property doubles as an
    /// "is a prompt shown" check.
    /// </summary>
    static PromptIcon Icon => Engine.FindAll<PromptIcon>().SingleOrDefault();

    /// <summary>
    /// Reminders are switched off by default so the focus goes straight to the winch button; five
    /// frames let the scene settle after the player is moved.
    /// </summary>
    void Play(float z, bool reminders = false)
    {
        Game.LoadPlay();
        Find<Transform>("MoveReminder").gameObject.SetActive(reminders);
        Find<Transform>("JumpReminder").gameObject.SetActive(reminders);
        PlayerController.Instance.Movement.Motor.SetPosition(new Vector3(0, 0, z));
        Step(5);
    }

    /// <summary>
    /// The winch runs from y 0 to y 1. With speed 1, the asserts below imply that each raised frame
    /// moves the point 0.02.
    /// </summary>
    static WinchController Winch(WinchController.WinchMode mode)
    {
        var winch = new GameObject("Winch").AddComponent<WinchController>();
        (winch.WinchPoint, winch.WinchStart, winch.WinchEnd) = (new GameObject().transform, new GameObject().transform, new GameObject().transform);
        winch.WinchEnd.position = Vector3.up;
        (winch.WinchSpeed, winch.ReturnGravity, winch.Mode) = (1, 2, mode);
        return winch;
    }

    /// <summary>
    /// Raise has to be called on every frame that should count as raised, so it is called once
    /// before each step.
    /// </summary>
    static float Raise(WinchController winch, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            winch.Raise();
            Step();
        }
        return winch.WinchPoint.position.y;
    }

    [Fact]
    public void Holding_the_button_raises_the_winch_which_falls_back_to_its_start_when_let_go()
    {
        // At z 1.1 the button is in reach. Thirty held frames lift the point to about 0.6, and
        // once the key is let go the point falls back, partway after 20 frames and all the way to
        // 0 after 50 more.
        Play(1.1f);
        var winch = Find<WinchController>("Winch");
        InputHost.Press("<Keyboard>/e");
        Step(30);
        float raised = winch.WinchPoint.position.y;
        Assert.InRange(raised, 0.5f, 0.7f);
        InputHost.Release("<Keyboard>/e");
        Step(20);
        Assert.InRange(winch.WinchPoint.position.y, 0.01f, raised - 0.1f);
        Step(50);
        Assert.Equal(0, winch.WinchPoint.position.y);
    }

    [Fact]
    public void The_winch_modes_keep_flip_or_bounce_the_direction()
    {
        // Single direction: 25 frames give 0.5, toggling changes nothing and 10 more give 0.7. The
        // point then stays at 0.7 with no raising.
        var single = Winch(WinchController.WinchMode.SingleDirection);
        Raise(single, 25);
        single.UpdateToggle();
        Assert.Equal(0.7f, Raise(single, 10), 3);
        Step(20);
        Assert.Equal(0.7f, single.WinchPoint.position.y, 3);

        // Flip mode reverses after the toggle, so 10 frames take 0.5 down to 0.3.
        var flip = Winch(WinchController.WinchMode.ToggleFlip);
        Raise(flip, 25);
        flip.UpdateToggle();
        Assert.Equal(0.3f, Raise(flip, 10), 3);

        // Loop mode bounces at the end: 50 frames reach 1, and the last 10 come back down to about
        // 0.8.
        Assert.InRange(Raise(Winch(WinchController.WinchMode.Loop), 60), 0.78f, 0.83f);
    }

    [Fact]
    public void Looking_at_the_button_shows_its_prompt_and_a_press_in_range_interacts()
    {
        // At z -0.5 the button is targeted and its prompt shown, but it is out of reach, so 30
        // held frames interact nothing.
        Play(-0.5f);
        int presses = 0;
        Button.OnInteract.AddListener(() => presses++);
        Assert.Same(Button, Interaction.Target);
        Assert.Equal("Raise the winch", Icon.Label.text);
        Assert.Equal("Keyboard/e", Icon.Images[0].ImageReference.sprite.name);
        // The prompt sits at the middle of the 1920x1080 screen.
        Assert.Equal(new Vector2(960, 540), (Vector2)Icon.transform.position);
        Hold("<Keyboard>/e", 30);
        Assert.Equal(0, presses);

        PlayerController.Instance.Movement.Motor.SetPosition(new Vector3(0, 0, 0.5f));
        Step();
        // Back in reach, the hold fill starts empty and tracks how long the key is held. Letting
        // go early resets it to 0 without an interaction.
        Assert.Equal(0, Icon.HoldFill.fillAmount);
        InputHost.Press("<Keyboard>/e");
        Step(10);
        Assert.InRange(Icon.HoldFill.fillAmount, 0.3f, 0.5f);
        InputHost.Release("<Keyboard>/e");
        Step();
        Assert.Equal(0, Icon.HoldFill.fillAmount);
        Assert.Equal(0, presses);
        InputHost.Press("<Keyboard>/e");
        // After 24 frames the fill is nearly full, and the press fires only a few frames later.
        // Holding on past that, or releasing, does not fire it again.
        Step(24);
        Assert.InRange(Icon.HoldFill.fillAmount, 0.9f, 1);
        Assert.Equal(0, presses);
        Step(5);
        Assert.Equal(1, presses);
        InputHost.Release("<Keyboard>/e");
        Step();
        Assert.Equal(1, presses);

        // Turning away clears the target and removes the prompt.
        Look(100, 0);
        Assert.Null(Interaction.Target);
        Assert.Null(Icon);
    }

    [Fact]
    public void Reminders_prompt_in_turn_and_hold_the_focus_until_satisfied()
    {
        Play(0, true);
        Step(5);
        var (move, jump) = (Find<InputReminder>("MoveReminder"), Find<InputReminder>("JumpReminder"));
        // The move reminder takes the focus first and shows all four keys. The jump reminder
        // cannot take the focus until move is satisfied.
        Assert.Same(move, Interaction.Target);
        Assert.Equal("Move", Icon.Label.text);
        Assert.Equal(new[] { "Keyboard/w", "Keyboard/s", "Keyboard/a", "Keyboard/d" }, Icon.Images.Select(i => i.ImageReference.sprite.name));
        Assert.False(jump.IsValidFocus(Interaction.ControlCamera.transform, out _));

        // Five held frames of s, and then of w, leave the reminder unsatisfied. Ten frames of w
        // satisfy it and pass the focus on to jump.
        Hold("<Keyboard>/s", 5);
        Assert.False(move.Pressed);
        Hold("<Keyboard>/w", 5);
        Assert.False(move.Pressed);
        Hold("<Keyboard>/w", 10);
        Step(5);
        Assert.True(move.Pressed);
        Assert.Same(jump, Interaction.Target);
        // Once jump is satisfied, the focus returns to the winch button.
        Hold("<Keyboard>/space", 2);
        Step(60);
        Assert.True(jump.Pressed);
        Assert.Same(Button, Interaction.Target);
    }

    [Fact]
    public void The_debug_menu_toggles_on_its_action_and_lists_the_interactables_and_the_target()
    {
        Play(0, true);
        var menu = Find<InteractionDebugMenu>("InteractionDebugMenu");
        Hold("<Keyboard>/f3");
        Assert.True(menu.DebugPanel.activeSelf);
        // With reminders on there are three interactables: the two reminders and the button.
        Assert.Equal("[Interaction Debug Info]\nActive interactables: 3\nFocus interactable: MoveReminder\n", menu.DebugText.text);
        Assert.Equal(3, menu.DebugPanel.GetComponentsInChildren<UnityEngine.UI.Image>().Length);
        Hold("<Keyboard>/f3");
        Assert.False(menu.DebugPanel.activeSelf);
    }

    [Fact]
    public void Prompt_icons_follow_the_scheme_of_the_last_device_used()
    {
        Play(0);
        // Each call asks the provider again, so every result reflects the scheme of the last
        // device used at that moment.
        string Sprite(string action) => Game.Provider.GetIconForAction(action).Images[0].ImageReference.sprite.name;
        Assert.Equal("Keyboard/space", Sprite("Jump"));
        InputHost.Set("<Gamepad>/leftStick", Vector2.up);
        Step();
        Assert.Equal("Gamepad/buttonSouth", Sprite("Jump"));
        Assert.Equal("Gamepad/leftStick", Sprite("Move"));
        Hold("<Keyboard>/w");
        Assert.Equal("Keyboard/w", Sprite("Move"));
        // An icon whose lookup text matches no sprite yields a null sprite.
        Game.Provider.Vector2CompositeIcon.Images[0].LookupText = "none";
        Assert.Null(Game.Provider.GetIconForAction("Move").Images[0].ImageReference.sprite);
    }

    /// <summary>Opens the options page of the menus and clicks the jump remapper.</summary>
    InputRemapper ClickRemapper()
    {
        // The options tab needs a step before its remapper is found.
        Game.LoadMenus();
        UIHost.Click(Find<Transform>("OptionsTab").gameObject);
        Step();
        var remapper = Find<InputRemapper>("JumpRemapper");
        UIHost.Click(remapper.gameObject);
        return remapper;
    }

    [Fact]
    public void A_click_rebinds_to_the_next_key_which_the_saved_settings_keep()
    {
        var jump = Game.Provider.GetAction("Jump");
        var remapper = ClickRemapper();
        // The action stays disabled while it waits for the next key.
        Assert.False(jump.enabled);
        Hold("<Keyboard>/k");
        Assert.Equal("<Keyboard>/k", jump.bindings[0].effectivePath);
        Assert.Equal("Keyboard/k", remapper.ActionImage.sprite.name);
        InputHost.Press("<Keyboard>/k");
        Step();
        Assert.True(jump.IsPressed());

        // Clearing the overrides and reloading shows that k comes back from the saved settings,
        // not from the live binding.
        Game.Preferences.SaveInputSettings();
        Game.Provider.InputActions.RemoveAllBindingOverrides();
        Game.Preferences.ReloadInputSettings();
        Assert.Equal("<Keyboard>/k", jump.bindings[0].effectivePath);
    }

    [Fact]
    public void A_button_rebind_skips_other_controls_and_escape_cancels_it()
    {
        var remapper = ClickRemapper();
        // Mouse movement during the rebind is skipped. Escape then cancels, which keeps space and
        // enables the action again.
        InputHost.Set("<Mouse>/delta", new Vector2(30, 0));
        Step();
        Hold("<Keyboard>/escape");
        var jump = Game.Provider.GetAction("Jump");
        Assert.Equal("<Keyboard>/space", jump.bindings[0].effectivePath);
        Assert.True(jump.enabled);
        Assert.Equal("Keyboard/space", remapper.ActionImage.sprite.name);
    }
}
