// Stand-in for Unity's Input System package (com.unity.inputsystem): actions from .inputactions JSON reading host-set controls (composites, schemes, the Hold interaction, overrides, rebinding, layouts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Composites;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;
using static UnityStub.InputHost;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    /// <summary>
    /// This stub has no action or asset property, unlike the package's InputActionReference, which
    /// resolves to an InputAction in an asset.
    /// </summary>
    public class InputActionReference : ScriptableObject { }

    /// <summary>
    /// Actions sit in one flat list, each carrying its map name; the package's asset keeps them in
    /// InputActionMap objects that can be found and enabled separately.
    /// </summary>
    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        internal readonly List<InputAction> actions = new();
        public IEnumerator<InputAction> GetEnumerator() => actions.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        InputControlScheme[] _schemes = Array.Empty<InputControlScheme>();

        public ReadOnlyArray<InputControlScheme> controlSchemes => new(_schemes);
        public bool enabled => actions.Any(a => a.enabled);
        public void Enable() { foreach (var a in actions) a.Enable(); }
        public void Disable() { foreach (var a in actions) a.Disable(); }

        /// <summary>Finds "Action" in any map or "Map/Action", ignoring case.</summary>
        public InputAction FindAction(string nameOrMapSlashName, bool throwIfNotFound = false)
        {
            int slash = nameOrMapSlashName.IndexOf('/');
            string map = slash < 0 ? null : nameOrMapSlashName[..slash], action = nameOrMapSlashName[(slash + 1)..];
            // Only names are matched here; the package's FindAction also accepts an action's id.
            var found = actions.FirstOrDefault(a => Eq(a.name, action) && (map == null || Eq(a.map, map)));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{nameOrMapSlashName}' in '{name}'");
            return found;
        }

        /// <summary>Reads the JSON form of an .inputactions file: maps (actions, bindings) and controlSchemes.</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            asset.name = Str(root, "name");
            foreach (var m in Arr(root, "maps"))
            {
                var bindings = Arr(m, "bindings").Select(b => new InputBinding
                {
                    name = Str(b, "name"), path = Str(b, "path"), groups = Str(b, "groups"), action = Str(b, "action"),
                    isComposite = Bool(b, "isComposite"), isPartOfComposite = Bool(b, "isPartOfComposite"),
                }).ToArray();
                foreach (var a in Arr(m, "actions"))
                {
                    string actionName = Str(a, "name");
                    asset.actions.Add(new InputAction(actionName, Enum.TryParse(Str(a, "type"), true, out InputActionType t) ? t : default, interactions: Str(a, "interactions"))
                    { map = Str(m, "name"), _bindings = bindings.Where(b => Eq(b.action, actionName)).ToArray() });
                }
            }
            asset._schemes = Arr(root, "controlSchemes").Select(s => new InputControlScheme(Str(s, "name"),
                Str(s, "bindingGroup") is { Length: > 0 } g ? g : Str(s, "name"), Arr(s, "devices").Select(d => Str(d, "devicePath")).ToArray())).ToArray();
            return asset;
        }

        internal static string Str(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
        static bool Bool(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;
        internal static IEnumerable<JsonElement> Arr(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();
    }

    /// <summary>Serializable: a component's InputAction field starts as an empty action, as in Unity.</summary>
    [Serializable]
    public class InputAction
    {
        internal const float PressPoint = 0.5f;
        internal string map;
        internal InputBinding[] _bindings;
        Vector2 _value;
        bool _pressed;
        InputActionPhase _phase = InputActionPhase.Disabled;
        int _pressFrame = -1, _completeFrame = -1;
        readonly float _holdDuration;
        float _startTime;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            _bindings = binding == null ? Array.Empty<InputBinding>() : new[] { new InputBinding { name = "", path = binding, groups = "", action = name } };
            _holdDuration = HoldDuration(interactions);
            allActions.Add(this);
        }

        /// <summary>The duration of a Hold among the interactions ("Hold", "Hold(duration=0.5)"; the package's default is 0.4 s),
        /// or -1 without one. Other interactions are not modelled.</summary>
        static float HoldDuration(string interactions)
        {
            var hold = Regex.Match(interactions ?? "", @"(?:^|,)\s*Hold\s*(\([^)]*\))?\s*(?:,|$)", RegexOptions.IgnoreCase);
            var duration = Regex.Match(hold.Groups[1].Value, @"duration\s*=\s*([\d.]+)");
            return !hold.Success ? -1 : duration.Success ? float.Parse(duration.Groups[1].Value, CultureInfo.InvariantCulture) : 0.4f;
        }

        public InputAction() : this(null) { }
        public string name { get; }
        public InputActionType type { get; }
        public ReadOnlyArray<InputBinding> bindings => new(_bindings);
        public bool enabled => _phase != InputActionPhase.Disabled;
        public event Action<CallbackContext> started, performed, canceled;

        public void Enable()
        {
            if (enabled) return;
            (_phase, _value) = (InputActionPhase.Waiting, default);
            // A button held when the action is enabled is no press: it has to be released first.
            _pressed = type == InputActionType.Button && Read().magnitude >= PressPoint;
            enabledActions.Add(this);
        }

        /// <summary>Disabling an action in progress cancels it, as in the package.</summary>
        public void Disable() => Stop(true);

        internal void Stop(bool notify)
        {
            if (!enabled) return;
            bool active = _phase != InputActionPhase.Waiting;
            (_phase, _value) = (InputActionPhase.Disabled, default);
            enabledActions.Remove(this);
            if (notify && active) canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled, default));
        }

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value);
        public bool IsPressed() => enabled && _pressed;
        public bool WasPressedThisFrame() => enabled && _pressFrame == frame;
        /// <summary>True in the frame the action stopped being performed (a plain button's release), as in the package.</summary>
        public bool WasCompletedThisFrame() => enabled && _completeFrame == frame;

        internal void ClearOverrides() { for (int i = 0; i < _bindings.Length; i++) _bindings[i].overridePath = null; }

        /// <summary>Once a frame. Button: started+performed on press, canceled on release. Value: started+performed on
        /// leaving zero, performed on change, canceled back at zero. With Hold, performed waits until the hold duration has
        /// passed, and an earlier release cancels.</summary>
        internal void Update()
        {
            var v = Read();
            bool pressed = v.magnitude >= PressPoint, wasPressed = _pressed, moved = v.x != _value.x || v.y != _value.y, active = v.x != 0 || v.y != 0;
            if (pressed && !wasPressed) _pressFrame = frame;
            (_pressed, _value) = (pressed, v);
            bool waiting = _phase == InputActionPhase.Waiting;
            // PassThrough is handled as Value here, with started, performed and canceled phases;
            // in the package a PassThrough action skips Started and performs on every value
            // change.
            bool begin = type == InputActionType.Button ? pressed && !wasPressed : active && waiting;
            bool end = !waiting && (type == InputActionType.Button ? !pressed : !active);
            if (begin)
            {
                (_phase, _startTime) = (_holdDuration < 0 ? InputActionPhase.Performed : InputActionPhase.Started, Time.time);
                Fire(started, InputActionPhase.Started);
                if (_holdDuration < 0) Fire(performed, InputActionPhase.Performed);
            }
            else if (end)
            {
                if (_phase == InputActionPhase.Performed) _completeFrame = frame;
                _phase = InputActionPhase.Waiting;
                Fire(canceled, InputActionPhase.Canceled);
            }
            else if (_phase == InputActionPhase.Started && Time.time - _startTime >= _holdDuration)
            {
                _phase = InputActionPhase.Performed;
                Fire(performed, InputActionPhase.Performed);
            }
            else if (moved && active && _phase == InputActionPhase.Performed && type != InputActionType.Button) Fire(performed, InputActionPhase.Performed);
        }

        void Fire(Action<CallbackContext> handlers, InputActionPhase phase)
        {
            if (enabled) handlers?.Invoke(new CallbackContext(this, phase, phase == InputActionPhase.Canceled ? default : _value));
        }

        /// <summary>The strongest of the bindings' values (a composite counts once, through its parts).</summary>
        internal Vector2 Read()
        {
            Vector2 best = default;
            for (int i = 0; i < _bindings.Length; i++)
            {
                var b = _bindings[i];
                if (b.isPartOfComposite) continue;
                Vector2 v;
                if (b.isComposite)
                {
                    int first = i + 1;
                    while (i + 1 < _bindings.Length && _bindings[i + 1].isPartOfComposite) i++;
                    var parts = new ArraySegment<InputBinding>(_bindings, first, i + 1 - first);
                    v = InputSystem.Composite(b.effectivePath)?.Read(part => Strongest(parts.Where(p => Eq(p.name, part)).Select(p => ReadPath(p.effectivePath)))) ?? default;
                }
                else v = ReadPath(b.effectivePath);
                if (v.magnitude > best.magnitude) best = v;
            }
            return best;
        }

        internal static T Convert<T>(Vector2 v) where T : struct =>
            v is T vector ? vector : v.x is T scalar ? scalar : throw new InvalidOperationException($"Cannot read a {typeof(T).Name}: the stand-in reads float or Vector2");

        public readonly struct CallbackContext
        {
            readonly Vector2 _value;
            internal CallbackContext(InputAction action, InputActionPhase phase, Vector2 value) => (this.action, this.phase, _value) = (action, phase, value);
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value);
        }
    }

    public struct InputBinding : IEquatable<InputBinding>
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public bool Equals(InputBinding o) =>
            (name, path, overridePath, groups, action, isComposite, isPartOfComposite) == (o.name, o.path, o.overridePath, o.groups, o.action, o.isComposite, o.isPartOfComposite);
        public override bool Equals(object obj) => obj is InputBinding b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(name, path, overridePath, groups, action, isComposite, isPartOfComposite);
    }

    public readonly struct InputControlScheme
    {
        readonly string[] _devices;
        internal InputControlScheme(string name, string bindingGroup, string[] devices) => (this.name, this.bindingGroup, _devices) = (name, bindingGroup, devices);
        public string name { get; }
        public string bindingGroup { get; }
        /// <summary>True when a device path of the scheme ("&lt;Keyboard&gt;") names the device's layout or a base of it.</summary>
        public bool SupportsDevice(InputDevice device) => device != null && _devices != null && _devices.Any(p => device.Is(p.Trim('<', '>', '/')));
    }

    public class InputControl
    {
        internal Vector2 value;
        internal InputControl(string name, InputDevice device) => (this.name, this.device) = (name, device ?? (InputDevice)this);
        public string name { get; }
        public InputDevice device { get; }
        public string path => device == this ? "/" + name : $"{device.path}/{name}";
        internal string bindingPath => $"<{device.layouts[0]}>/{name}";
        internal bool Matches(string path) => SplitPath(path) is (string layout, string control) && device.Is(layout) && Eq(name, control);
    }

    public class InputDevice : InputControl
    {
        internal readonly string[] layouts;
        internal readonly List<InputControl> controls = new();
        internal InputDevice(params string[] layouts) : base(layouts[0], null) => this.layouts = layouts;
        internal bool Is(string layout) => layouts.Any(l => Eq(l, layout));
    }

    public class Keyboard : InputDevice { internal Keyboard() : base("Keyboard") { } }
    public class Mouse : InputDevice { internal Mouse() : base("Mouse", "Pointer") { } }
    public class Gamepad : InputDevice { internal Gamepad() : base("Gamepad") { } }

    public abstract class InputBindingComposite
    {
        /// <summary>part(name): the strongest value among the parts of that name.</summary>
        internal abstract Vector2 Read(Func<string, Vector2> part);
        internal static float On(Vector2 v) => v.magnitude >= InputAction.PressPoint ? 1 : 0;
    }

    public static class InputSystem
    {
        static readonly Dictionary<string, InputBindingComposite> s_composites = new(StringComparer.OrdinalIgnoreCase)
        {
            ["1DAxis"] = new AxisComposite(), ["Axis"] = new AxisComposite(), ["2DVector"] = new Vector2Composite(), ["Dpad"] = new Vector2Composite(),
            ["3DVector"] = new Vector3Composite(), ["OneModifier"] = new OneModifierComposite(), ["TwoModifiers"] = new TwoModifiersComposite(),
            ["ButtonWithOneModifier"] = new ButtonWithOneModifier(), ["ButtonWithTwoModifiers"] = new ButtonWithTwoModifiers(),
        };

        /// <summary>A control layout and the stand-in's three devices with their control names.</summary>
        internal static readonly (string name, bool device, string[] controls)[] layouts =
        {
            ("Button", false, Array.Empty<string>()),
            ("Keyboard", true, "space enter tab escape backspace leftShift rightShift leftCtrl rightCtrl leftAlt rightAlt upArrow downArrow leftArrow rightArrow".Split(' ')
                .Concat(Enumerable.Range('a', 26).Select(c => ((char)c).ToString())).Concat(Enumerable.Range(0, 10).Select(d => d.ToString()))
                .Concat(Enumerable.Range(1, 12).Select(f => "f" + f)).ToArray()),
            ("Mouse", true, "position delta scroll leftButton rightButton middleButton".Split(' ')),
            ("Gamepad", true, "dpad leftStick rightStick buttonSouth buttonEast buttonWest buttonNorth leftShoulder rightShoulder leftTrigger rightTrigger start select leftStickPress rightStickPress".Split(' ')),
        };

        internal static InputBindingComposite Composite(string path) =>
            path != null && s_composites.TryGetValue(path.Split('(')[0], out var c) ? c : null;

        /// <summary>The composite type a binding path names ("2DVector", "2DVector(mode=2)"), or null.</summary>
        public static Type TryGetBindingComposite(string compositeName) => Composite(compositeName)?.GetType();
        /// <summary>
        /// Only Button, Keyboard, Mouse and Gamepad are listed, unlike the package, which lists
        /// every registered layout.
        /// </summary>
        public static IEnumerable<string> ListLayouts() => layouts.Select(l => l.name);
        public static InputControlLayout LoadLayout(string name) =>
            layouts.Where(l => Eq(l.name, name)).Select(l => new InputControlLayout(l.name, l.device, l.controls)).FirstOrDefault();
    }

    public static class InputActionRebindingExtensions
    {
        /// <summary>{"bindings":[{"action":"Map/Action","index":n,"path":"..."}]} (the package keys by binding id).</summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset) => JsonSerializer.Serialize(new
        {
            bindings = asset.actions.SelectMany(a => a._bindings.Select((b, i) => (b, i)).Where(x => x.b.overridePath != null)
                .Select(x => new { action = a.map + "/" + a.name, index = x.i, path = x.b.overridePath })),
        });

        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting) asset.RemoveAllBindingOverrides();
            if (string.IsNullOrWhiteSpace(json)) return;
            using var doc = JsonDocument.Parse(json);
            foreach (var o in InputActionAsset.Arr(doc.RootElement, "bindings"))
            {
                var action = asset.FindAction(InputActionAsset.Str(o, "action"));
                int i = o.TryGetProperty("index", out var n) && n.TryGetInt32(out var k) ? k : -1;
                if (action != null && i >= 0 && i < action._bindings.Length) action._bindings[i].overridePath = InputActionAsset.Str(o, "path");
            }
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset asset) { foreach (var a in asset.actions) a.ClearOverrides(); }

        /// <summary>Listens for the next actuated control that passes the filters and makes it the target binding's overridePath.</summary>
        public class RebindingOperation
        {
            InputAction _action;
            int _binding = -1;
            string _cancel;
            Type _expected;
            readonly List<string> _excluded = new();
            Action<RebindingOperation> _onCancel, _onComplete;

            public bool started { get; private set; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { _onCancel = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { _onComplete = callback; return this; }
            public RebindingOperation WithAction(InputAction action) { _action = action; return this; }
            public RebindingOperation WithTargetBinding(int bindingIndex) { _binding = bindingIndex; return this; }
            public RebindingOperation WithCancelingThrough(string binding) { _cancel = binding; return this; }
            public RebindingOperation WithExpectedControlType<TControl>() where TControl : InputControl { _expected = typeof(TControl); return this; }
            public RebindingOperation WithControlsExcluding(string path) { _excluded.Add(path); return this; }

            /// <summary>Stops (no OnCancel), clears action, binding and filters. Unlike the package it keeps OnCancel/OnComplete,
            /// which InputRemapper sets once and then resets before each rebind.</summary>
            public RebindingOperation Reset()
            {
                Stop();
                (_action, _binding, _cancel, _expected) = (null, -1, null, null);
                _excluded.Clear();
                return this;
            }

            public RebindingOperation Start()
            {
                if (_action == null || _action.enabled) throw new InvalidOperationException("Rebinding needs an action, and it must be disabled");
                if (_binding < 0 || _binding >= _action._bindings.Length) throw new ArgumentOutOfRangeException(nameof(WithTargetBinding));
                if (!started) rebinds.Add(this);
                started = true;
                return this;
            }

            public void Cancel() { if (Stop()) _onCancel?.Invoke(this); }

            bool Stop()
            {
                started = false;
                return rebinds.Remove(this);
            }

            internal void Consider(InputControl control)
            {
                if (!started) return;
                if (_cancel != null && control.Matches(_cancel)) Cancel();
                else if (!_excluded.Any(control.Matches) && (_expected == null || _expected.IsInstanceOfType(control)))
                {
                    _action._bindings[_binding].overridePath = control.bindingPath;
                    Stop();
                    _onComplete?.Invoke(this);
                }
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl { internal ButtonControl(string name, InputDevice device) : base(name, device) { } }
    public class Vector2Control : InputControl { internal Vector2Control(string name, InputDevice device) : base(name, device) { } }
}

namespace UnityEngine.InputSystem.Composites
{
    public class AxisComposite : InputBindingComposite { internal override Vector2 Read(Func<string, Vector2> p) => new(p("positive").magnitude - p("negative").magnitude, 0); }
    /// <summary>Digital and normalized, the package's default mode: WASD diagonals read (0.71, 0.71).</summary>
    public class Vector2Composite : InputBindingComposite
    {
        internal override Vector2 Read(Func<string, Vector2> p) => new Vector2(On(p("right")) - On(p("left")), On(p("up")) - On(p("down"))).normalized;
    }
    /// <summary>Known to TryGetBindingComposite; values here are 2D, so it reads nothing.</summary>
    public class Vector3Composite : InputBindingComposite { internal override Vector2 Read(Func<string, Vector2> p) => default; }
    public class OneModifierComposite : InputBindingComposite { internal override Vector2 Read(Func<string, Vector2> p) => On(p("modifier")) > 0 ? p("binding") : default; }
    public class TwoModifiersComposite : InputBindingComposite { internal override Vector2 Read(Func<string, Vector2> p) => On(p("modifier1")) * On(p("modifier2")) > 0 ? p("binding") : default; }
    public class ButtonWithOneModifier : InputBindingComposite { internal override Vector2 Read(Func<string, Vector2> p) => On(p("modifier")) > 0 ? p("button") : default; }
    public class ButtonWithTwoModifiers : InputBindingComposite { internal override Vector2 Read(Func<string, Vector2> p) => On(p("modifier1")) * On(p("modifier2")) > 0 ? p("button") : default; }
}

namespace UnityEngine.InputSystem.Layouts
{
    public class InputControlLayout
    {
        internal InputControlLayout(string name, bool isDeviceLayout, string[] controls) =>
            (this.name, this.isDeviceLayout, this.controls) = (name, isDeviceLayout, new(controls.Select(c => new ControlItem(c)).ToArray()));
        public string name { get; }
        public bool isDeviceLayout { get; }
        public ReadOnlyArray<ControlItem> controls { get; }

        /// <summary>No stand-in control is noisy (the package marks sensors so).</summary>
        public readonly struct ControlItem
        {
            internal ControlItem(string name) => this.name = name;
            public string name { get; }
            public bool isNoisy => false;
        }
    }
}

namespace UnityEngine.InputSystem.Users
{
    public struct InputUser
    {
        public static int listenForUnpairedDeviceActivity { get; set; }
        /// <summary>Raised on every actuation while listening: no device is ever paired here.</summary>
        public static event Action<InputControl, InputEventPtr> onUnpairedDeviceUsed;
        /// <summary>
        /// Handlers get an empty InputEventPtr here, unlike the package, which passes the event
        /// that carried the input.
        /// </summary>
        internal static void Used(InputControl control) { if (listenForUnpairedDeviceActivity > 0) onUnpairedDeviceUsed?.Invoke(control, default); }
        internal static void Reset() { listenForUnpairedDeviceActivity = 0; onUnpairedDeviceUsed = null; }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] _array;
        public ReadOnlyArray(TValue[] array) => _array = array;
        TValue[] Items => _array ?? Array.Empty<TValue>();
        public int Count => Items.Length;
        public TValue this[int index] => Items[index];
        public int IndexOf(Predicate<TValue> predicate) => Array.FindIndex(Items, predicate);
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.LowLevel { public struct InputEventPtr { } }

namespace UnityEngine.InputSystem.UI { public class InputSystemUIInputModule { } }

namespace UnityStub
{
    /// <summary>Host input: Press/Release/Set a control by path ("&lt;Keyboard&gt;/space", "&lt;Mouse&gt;/delta", "&lt;Gamepad&gt;/leftStick").
    /// Changes apply when the next frame begins; a delta or scroll lasts that one frame.</summary>
    public static class InputHost
    {
        internal static int frame;
        internal static readonly List<InputAction> allActions = new(), enabledActions = new();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new();
        static readonly List<InputDevice> s_devices = new();
        static readonly List<(InputControl control, Vector2 value)> s_pending = new();

        public static void Press(string path) => Set(path, 1f);
        public static void Release(string path) => Set(path, 0f);
        public static void Set(string path, float value) => Set(path, new Vector2(value, 0));
        public static void Set(string path, Vector2 value) => s_pending.Add((Control(path), value));

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook() { Engine.EarlyUpdate += Update; Engine.Resetting += Reset; }

        /// <summary>Disables all actions (no callbacks); drops overrides, rebinds, devices, pending changes, InputUser listeners.</summary>
        internal static void Reset()
        {
            foreach (var a in allActions) { a.Stop(false); a.ClearOverrides(); }
            foreach (var r in rebinds.ToArray()) r.Reset();
            allActions.Clear(); s_devices.Clear(); s_pending.Clear();
            InputUser.Reset();
        }

        static void Update()
        {
            frame++;
            foreach (var c in s_devices.SelectMany(d => d.controls).Where(c => c.name is "delta" or "scroll")) c.value = default;
            var changes = s_pending.ToArray();
            s_pending.Clear();
            foreach (var (c, v) in changes) c.value = v;
            foreach (var (c, v) in changes)
                if (v.magnitude >= InputAction.PressPoint)
                {
                    InputUser.Used(c);
                    foreach (var r in rebinds.ToArray()) r.Consider(c);
                }
            foreach (var a in enabledActions.ToArray()) if (a.enabled) a.Update();
        }

        /// <summary>The control at a path, made on first use; throws for a control the stand-in's layouts lack.</summary>
        static InputControl Control(string path)
        {
            var (layout, name) = SplitPath(path) ?? default;
            var def = InputSystem.layouts.FirstOrDefault(l => l.device && Eq(l.name, layout));
            string canonical = def.controls?.FirstOrDefault(c => Eq(c, name)) ?? throw new ArgumentException($"No control '{path}' on Keyboard, Mouse or Gamepad", nameof(path));
            var device = s_devices.FirstOrDefault(d => d.name == def.name);
            if (device == null) s_devices.Add(device = def.name switch { "Keyboard" => new Keyboard(), "Mouse" => new Mouse(), _ => new Gamepad() });
            var control = device.controls.FirstOrDefault(c => c.name == canonical);
            if (control == null)
                device.controls.Add(control = canonical is "position" or "delta" or "scroll" or "leftStick" or "rightStick" or "dpad"
                    ? new Vector2Control(canonical, device) : new ButtonControl(canonical, device));
            return control;
        }

        internal static Vector2 ReadPath(string path) => Strongest(s_devices.SelectMany(d => d.controls).Where(c => c.Matches(path)).Select(c => c.value));
        internal static Vector2 Strongest(IEnumerable<Vector2> values) => values.Aggregate(default(Vector2), (a, v) => v.magnitude > a.magnitude ? v : a);
        internal static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal static (string layout, string control)? SplitPath(string path)
        {
            int slash = path?.Length > 1 ? path.IndexOf('/', 1) : -1;
            return slash < 0 ? null : (path[..slash].Trim('<', '>', '/'), path[(slash + 1)..]);
        }
    }
}
