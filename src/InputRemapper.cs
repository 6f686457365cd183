/*
 * Turns a selectable UI element into a control that rebinds one binding of an input action at run
 * time. Clicking or submitting starts the single shared rebinding operation for this remapper and
 * records it as the active one. The static cancel and complete callbacks then refresh that
 * remapper's label and turn its provider's actions back on. The icon and label are also redrawn on
 * enable, on deselect and whenever input settings are reloaded.
 */
using System.Linq;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public class InputRemapper : Selectable, IPointerClickHandler, ISubmitHandler
{
    /// <summary>
    /// There is one rebinding operation for all remappers, built on first use and reconfigured for
    /// each new rebind.
    /// </summary>
    private static InputActionRebindingExtensions.RebindingOperation s_rebindOperation;
    /// <summary>
    /// This is the remapper that started the latest rebind, and the static Cancel and Complete
    /// callbacks act on it.
    /// </summary>
    private static InputRemapper s_activeRemapper;

    public InputProvider Provider;
    [ActionReference(nameof(Provider))]
    public string Action;
    public bool IsButton;
    public bool IsDelta;
    [Popup(nameof(Bindings))]
    public int Binding;
    public Image ActionImage;
    public TMP_Text ActionDisplay;

    private static void ListenForRebind(InputRemapper remapper)
    {
        // The provider's actions are off while listening, so the new control's input does not
        // trigger them, and on again once the rebind ends.
        remapper.Provider.ForceActivation(state: false);

        if (s_rebindOperation == null)
        {
            s_rebindOperation = new InputActionRebindingExtensions.RebindingOperation()
                .OnCancel(Cancel)
                .OnComplete(Complete);
        }

        InputAction action = remapper.Provider.GetAction(remapper.Action);

        // Each rebind resets the shared operation, then aims it at this remapper's action and
        // binding index, with the keyboard escape key cancelling.
        s_rebindOperation.Reset()
            .WithAction(action)
            .WithTargetBinding(remapper.Binding)
            .WithCancelingThrough("<Keyboard>/escape");

        // Button actions accept only button controls. Delta actions exclude pointer position, so
        // that control is never picked as the new binding.
        if (remapper.IsButton)
        {
            s_rebindOperation.WithExpectedControlType<ButtonControl>();
        }
        else if (remapper.IsDelta)
        {
            s_rebindOperation.WithControlsExcluding("<Pointer>/position");
        }

        s_rebindOperation.Start();

        // This is set for every rebind, so a later click on another remapper takes over the
        // callbacks.
        s_activeRemapper = remapper;
    }

    private static void Cancel(InputActionRebindingExtensions.RebindingOperation op)
    {
        s_activeRemapper.OnCancel();
        s_activeRemapper.Provider.ForceActivation(state: true);
    }

    private static void Complete(InputActionRebindingExtensions.RebindingOperation op)
    {
        s_activeRemapper.OnComplete();
        s_activeRemapper.Provider.ForceActivation(state: true);
    }

    /// <summary>
    /// Supplies the editor popup for Binding with one effective path per binding, in binding order
    /// so each index matches. It returns null when there is no provider or no action of that name.
    /// </summary>
    private string[] Bindings()
    {
        if (Provider == null)
        {
            return null;
        }

        InputAction action = Provider.InputActions.FindAction(Action);
        if (action == null)
        {
            return null;
        }

        return action.bindings.Select(x => x.effectivePath).ToArray();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Subscribing here means reloaded input settings redraw this label. OnDisable removes the
        // handler again.
        OptionPreferences.OnInputReload += RefreshImage;

        RefreshImage();
    }

    public void RefreshImage()
    {
        InputAction action = Provider.GetAction(Action);
        InputIconMapping mapping = Provider.GetIconMapping(action, Binding);

        InputProvider.SetSprite(ActionImage, mapping.Icon);

        // With at most one binding or an index out of range, only the action name is shown; for
        // example, index 2 of a two-binding action shows just the name.
        if (action.bindings.Count <= 1 || Binding < 0 || Binding >= action.bindings.Count)
        {
            ActionDisplay.text = action.name;

            return;
        }

        string bindingName = action.bindings[Binding].name;

        // An unnamed binding also falls back to the action name, while a named one shows as
        // action/binding.
        if (bindingName == string.Empty)
        {
            ActionDisplay.text = action.name;

            return;
        }

        ActionDisplay.text = $"{action.name}/{bindingName}";
    }

    private void OnCancel()
    {
        RefreshImage();
    }

    private void OnComplete()
    {
        RefreshImage();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        OptionPreferences.OnInputReload -= RefreshImage;

        // A rebind still running when the remapper is disabled or deselected is cancelled, so the
        // provider's actions are on again.
        if (s_rebindOperation != null && s_rebindOperation.started)
        {
            s_rebindOperation.Cancel();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ListenForRebind(this);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        ListenForRebind(this);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        // The operation is static, so deselecting this element cancels a rebind even if another
        // remapper started it.
        if (s_rebindOperation != null && s_rebindOperation.started)
        {
            s_rebindOperation.Cancel();
        }

        // The label is redrawn even when no rebind was running.
        RefreshImage();
    }
}
