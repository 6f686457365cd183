// Stand-in for Unity UI (UnityEngine.UI, EventSystems) and TextMeshPro widgets (TMPro); UnityStub.UIHost clicks, hovers, selects, types.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData { public PointerEventData(EventSystem eventSystem) : base(eventSystem) { } }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        [NonSerialized] GameObject _selected;
        public GameObject currentSelectedGameObject => _selected;
        protected override void OnEnable() => current = this;
        /// <summary>
        /// Disabling the current one leaves none here, while Unity falls back to another enabled
        /// EventSystem.
        /// </summary>
        protected override void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == _selected) return;
            var (old, data) = (_selected, new BaseEventData(this));
            // The new object is already currentSelectedGameObject when OnDeselect runs. Unity
            // swaps it only after the deselect and rejects a nested call made from either handler.
            _selected = selected;
            UnityStub.UIHost.Execute<IDeselectHandler>(old, h => h.OnDeselect(data));
            UnityStub.UIHost.Execute<ISelectHandler>(selected, h => h.OnSelect(data));
        }
    }
}

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public bool wrapAround;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected static Selectable[] s_Selectables = new Selectable[10];
        protected static int s_SelectableCount;

        public Navigation navigation { get; set; } = new() { mode = Navigation.Mode.Automatic };
        public bool interactable { get; set; } = true;
        public virtual bool IsInteractable() => interactable;

        protected override void OnEnable()
        {
            if (s_SelectableCount == s_Selectables.Length) Array.Resize(ref s_Selectables, s_SelectableCount * 2);
            s_Selectables[s_SelectableCount++] = this;
        }

        protected override void OnDisable()
        {
            int i = Array.IndexOf(s_Selectables, this, 0, s_SelectableCount);
            if (i < 0) return;
            s_Selectables[i] = s_Selectables[--s_SelectableCount];
            s_Selectables[s_SelectableCount] = null;
        }

        public virtual Selectable FindSelectableOnUp() => Find(navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
        public virtual Selectable FindSelectableOnLeft() => Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => Find(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);

        // Explicit pick, else the nearest navigable selectable ahead along dir (turned with this), by position.
        Selectable Find(Selectable pick, Navigation.Mode axis, Vector3 dir)
        {
            if (navigation.mode == Navigation.Mode.Explicit) return pick;
            dir = transform.rotation * dir;
            return (navigation.mode & axis) == 0 ? null : s_Selectables.Take(s_SelectableCount)
                .Where(s => s != this && s.IsInteractable() && s.navigation.mode != Navigation.Mode.None)
                .Select(s => (s, v: s.transform.position - transform.position)).Where(p => Vector3.Dot(dir, p.v) > 0)
                .OrderByDescending(p => Vector3.Dot(dir, p.v) / p.v.sqrMagnitude).FirstOrDefault().s;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        bool _isOn;
        public UnityEvent<bool> onValueChanged = new();
        public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => _isOn = value;
        public void OnPointerClick(PointerEventData eventData) => OnSubmit(eventData);
        public void OnSubmit(BaseEventData eventData) { if (isActiveAndEnabled && IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        float _value;
        public UnityEvent<float> onValueChanged = new();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public float value { get => _value; set => Set(value, true); }
        public float normalizedValue { get => Mathf.InverseLerp(minValue, maxValue, _value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool notify)
        {
            input = Mathf.Clamp(input, minValue, maxValue);
            if (input == _value) return;
            _value = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float _fill = 1;
        public Sprite sprite { get; set; }
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }
}

namespace TMPro
{
    public class TMP_Text : MaskableGraphic { public string text { get; set; } = ""; }

    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_Dropdown : Selectable
    {
        public class OptionData { public string text; public OptionData(string text) => this.text = text; }

        int _value;
        public List<OptionData> options { get; set; } = new();
        public UnityEvent<int> onValueChanged = new();
        /// <summary>Kept in -1 (none) .. options.Count - 1.</summary>
        public int value { get => _value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        public void ClearOptions() { options.Clear(); _value = 0; }
        public void AddOptions(List<string> options) => this.options.AddRange(options.Select(o => new OptionData(o)));
        void Set(int input, bool notify)
        {
            input = Mathf.Clamp(input, -1, options.Count - 1);
            if (input == _value) return;
            _value = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }

    public class TMP_InputField : Selectable
    {
        public enum InputType { Standard, AutoCorrect, Password }
        public enum ContentType { Standard, IntegerNumber, DecimalNumber, Password }

        string _text = "";
        public InputType inputType { get; set; }
        public ContentType contentType { get; set; }
        public UnityEvent<string> onValueChanged = new(), onEndEdit = new();
        /// <summary>An IntegerNumber field keeps only digits and a leading minus.</summary>
        public string text { get => _text; set => Set(value, true); }
        public void SetTextWithoutNotify(string input) => Set(input, false);
        void Set(string input, bool notify)
        {
            input ??= "";
            // Only IntegerNumber is filtered here, while TMP_InputField also filters DecimalNumber
            // to digits, one decimal point and a leading minus.
            if (contentType == ContentType.IntegerNumber)
                input = new string(input.Where((c, i) => char.IsDigit(c) || c == '-' && i == 0).ToArray());
            if (input == _text) return;
            _text = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }
}

namespace UnityStub
{
    /// <summary>UI events as the EventSystem sends them: click and submit to the first object up the parents with an enabled handler,
    /// enter and exit to the object and each parent. Uses EventSystem.current, made when missing.</summary>
    public static class UIHost
    {
        public static EventSystem Current => EventSystem.current != null ? EventSystem.current : new GameObject("EventSystem").AddComponent<EventSystem>();

        /// <summary>Selects the target if an interactable, navigable Selectable (as a press does), then clicks. False if unhandled.</summary>
        public static bool Click(GameObject go)
        {
            var target = Handler<IPointerClickHandler>(go);
            var sel = target != null ? target.GetComponent<Selectable>() : null;
            if (sel != null && sel.IsInteractable() && sel.navigation.mode != Navigation.Mode.None) Select(target);
            return Execute<IPointerClickHandler>(target, h => h.OnPointerClick(new PointerEventData(Current)));
        }

        /// <summary>Submits on the object, or on the selected one when none is given.</summary>
        public static bool Submit(GameObject go = null) =>
            Execute<ISubmitHandler>(Handler<ISubmitHandler>(go != null ? go : Current.currentSelectedGameObject), h => h.OnSubmit(new BaseEventData(Current)));

        public static void Enter(GameObject go) { for (var t = go.transform; t != null; t = t.parent) Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(new(Current))); }
        public static void Exit(GameObject go) { for (var t = go.transform; t != null; t = t.parent) Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(new(Current))); }

        public static void Select(GameObject go) => Current.SetSelectedGameObject(go);

        /// <summary>Types the text (onValueChanged if it changes), leaves the field (onEndEdit). False if not interactable.</summary>
        public static bool Type(TMPro.TMP_InputField field, string text)
        {
            if (!field.isActiveAndEnabled || !field.IsInteractable()) return false;
            field.text = text;
            field.onEndEdit.Invoke(field.text);
            return true;
        }

        static GameObject Handler<T>(GameObject go) =>
            go == null || Handlers<T>(go).Any() ? go : Handler<T>(go.transform.parent != null ? go.transform.parent.gameObject : null);

        static IEnumerable<T> Handlers<T>(GameObject go) => go.GetComponents<Component>().Where(c => c is T && (c is not Behaviour b || b.isActiveAndEnabled)).Cast<T>();

        internal static bool Execute<T>(GameObject go, Action<T> send)
        {
            var handlers = go != null ? Handlers<T>(go).ToArray() : Array.Empty<T>();
            foreach (var h in handlers) send(h);
            return handlers.Length > 0;
        }
    }
}
