/*
 * Base for components that pass one named preference of a given type to a UnityEvent. On enable it
 * subscribes to global changes and raises OnPreferenceChanged with the current value. After that
 * it raises the event only when another sender changes the same name, so the component's own
 * writes, tagged with itself, do not echo back. GetPrefs lists the names of matching type for the
 * editor popup.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.Events;

public abstract class Preference<T> : MonoBehaviour
{
    protected abstract OptionPreferences.PreferenceType PrefType { get; }

    public OptionPreferences Preferences;
    [Popup(nameof(GetPrefs), System.Reflection.MemberTypes.Property)]
    public string PreferenceName;
    public UnityEvent<T> OnPreferenceChanged;

    public abstract T Value { get; set; }

    protected string[] GetPrefs => Preferences == null ? null :
        Preferences.Preferences.Where(x => x.Type == PrefType).Select(x => x.Name).ToArray();

    void OnEnable()
    {
        OptionPreferences.OnGlobalPreferenceChanged += PrefChanged;
        OnPreferenceChanged.Invoke(Preferences.Get<T>(PreferenceName));
    }

    private void PrefChanged(string name, object sender)
    {
        if (name != PreferenceName || (object)this == sender)
        {
            return;
        }

        OnPreferenceChanged.Invoke(Preferences.Get<T>(PreferenceName));
    }

    void OnDisable()
    {
        OptionPreferences.OnGlobalPreferenceChanged -= PrefChanged;
    }
}
