/*
 * Drives the inspector popups through a stub editor and checks both the option list each popup
 * offers and the value a pick writes back. The cases cover preference names, input bindings and
 * actions, and tags. They also cover inputs that leave the field unchanged: no action chosen, and
 * no provider.
 */
using UnityEditor;
using UnityEngine;
using UnityStub;
using Xunit;

/// <summary>Job 14: the inspector popups behind Popup and ActionReference.</summary>
public class EditorTests : GameTest
{
    /// <summary>
    /// The stub popup returns whatever index is stored before the draw, so the index must be set
    /// first; drawing the field then applies that pick to the target.
    /// </summary>
    static void Pick(Object target, string field, int index)
    {
        EditorGUI.PickedIndex = index;
        EditorHost.DrawField(target, field);
    }

    [Fact]
    public void Popups_list_preference_names_bindings_actions_and_tags_and_set_the_pick()
    {
        var holder = new GameObject();
        // Inactive, so the components added below are only wired and drawn, never woken.
        holder.SetActive(false);
        var preference = holder.AddComponent<FloatPreference>();
        preference.Preferences = Game.Preferences;
        Pick(preference, nameof(preference.PreferenceName), 0);
        Assert.Equal(new[] { "MouseSensitivity" }, EditorGUI.LastPopupOptions);
        Assert.Equal("MouseSensitivity", preference.PreferenceName);

        var remapper = holder.AddComponent<InputRemapper>();
        (remapper.Provider, remapper.Action) = (Game.Provider, "Move");
        Pick(remapper, nameof(remapper.Binding), 2);
        // The composite's own entry comes first, then its four key parts, then the stick, so index
        // 2 is "<Keyboard>/s"; the field stores the index, not the path.
        Assert.Equal(new[] { "2DVector", "<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d", "<Gamepad>/leftStick" }, EditorGUI.LastPopupOptions);
        Assert.Equal(2, remapper.Binding);
        Pick(remapper, nameof(remapper.Action), 2);
        Assert.Equal("Jump", remapper.Action);
        var blank = holder.AddComponent<InputRemapper>();
        blank.Provider = Game.Provider;
        // This remapper has no Action, and the test expects picking index 1 to leave Binding at 0.
        Pick(blank, nameof(blank.Binding), 1);
        Assert.Equal(0, blank.Binding);

        var trigger = holder.AddComponent<TriggerCallbacks>();
        // Index 5 of the tag popup is "Player".
        Pick(trigger, nameof(trigger.TargetTag), 5);
        Assert.Equal("Player", trigger.TargetTag);

        // Without a provider the action popup has nothing to offer, and the test expects Action to
        // keep its earlier pick, "Jump".
        remapper.Provider = null;
        Pick(remapper, nameof(remapper.Action), 0);
        Assert.Equal("Jump", remapper.Action);
    }
}
