/*
 * Holds named, typed default preferences and reads and writes them through PlayerPrefs, where a
 * stored value takes priority over the default. Every setter saves at once and raises
 * OnGlobalPreferenceChanged with the name and a sender object, which Preference components listen
 * to. Input binding overrides are stored as JSON under one key and applied to the input provider's
 * actions. ValidatePrefs restores defaults once while the restore flag is missing or 1, then
 * reloads input.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.InputSystem;

[CreateAssetMenu]
public class OptionPreferences : ScriptableObject
{
    /// <summary>
    /// In each default entry, a getter reads only the value field matching its own type.
    /// </summary>
    [System.Serializable]
    public struct Preference
    {
        public string Name;
        public PreferenceType Type;
        public string StringValue;
        public int IntValue;
        public float FloatValue;
        public bool BoolValue;
    }

    public enum PreferenceType
    {
        String,
        Integer,
        Boolean,
        Float
    }

    public Preference[] Preferences;
    public InputProvider InputProvider;

    public static System.Action OnInputReload;
    public static System.Action<string, object> OnGlobalPreferenceChanged;

    public void ValidatePrefs()
    {
        // LoadDefaultPrefs deletes every key, including this flag, so the flag has to be written
        // after it. If it were written first, defaults would be restored again on the next run.
        if (PlayerPrefs.GetInt("s_restoreDefaults", 1) == 1)
        {
            LoadDefaultPrefs();
            PlayerPrefs.SetInt("s_restoreDefaults", 0);
        }

        PlayerPrefs.Save();

        ReloadInputSettings();
    }

    public void SaveInputSettings()
    {
        PlayerPrefs.SetString("s_inputOverrides", InputProvider.InputActions.SaveBindingOverridesAsJson());
        PlayerPrefs.Save();
    }

    public void ReloadInputSettings()
    {
        // With no stored overrides, all run-time overrides are removed, so the actions use the
        // bindings from their asset.
        if (PlayerPrefs.HasKey("s_inputOverrides"))
        {
            InputProvider.InputActions.LoadBindingOverridesFromJson(PlayerPrefs.GetString("s_inputOverrides"));
        }
        else
        {
            InputProvider.InputActions.RemoveAllBindingOverrides();
        }

        // The provider is reloaded before OnInputReload fires, so listeners run after the new
        // bindings are in place.
        InputProvider.ReloadInput();
        OnInputReload?.Invoke();
    }

    public void LoadDefaultPrefs()
    {
        // Deleting all keys also drops the stored input overrides, so the reload below clears
        // every binding override.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        ReloadInputSettings();
    }

    /// <summary>
    /// Dispatches on T to the typed getter, casting through object because T is not known at
    /// compile time. For example, Get&lt;int&gt;("x") returns GetInt("x"), while a type such as
    /// double throws NotSupportedException.
    /// </summary>
    public T Get<T>(string name)
    {
        if (typeof(T) == typeof(bool))
        {
            return (T)(object)GetBool(name);
        }

        if (typeof(T) == typeof(int))
        {
            return (T)(object)GetInt(name);
        }

        if (typeof(T) == typeof(float))
        {
            return (T)(object)GetFloat(name);
        }

        if (typeof(T) == typeof(string))
        {
            return (T)(object)GetString(name);
        }

        throw new System.NotSupportedException($"Type {typeof(T)} is not supported.");
    }

    public void SetBool(string name, bool value, object callback)
    {
        // Booleans are stored as ints, 1 for true and 0 for false, and GetBool treats only 1 as
        // true.
        PlayerPrefs.SetInt(name, value ? 1 : 0);
        PlayerPrefs.Save();

        // The callback names the sender so it can skip its own change.
        OnGlobalPreferenceChanged?.Invoke(name, callback);
    }

    public bool GetBool(string name)
    {
        // The default comes from the first entry with this name and type. With no such entry,
        // FirstOrDefault yields a zeroed struct, so the default is false here and 0 in GetInt and
        // GetFloat.
        return PlayerPrefs.GetInt(name, Preferences.FirstOrDefault(x => x.Name == name && x.Type == PreferenceType.Boolean).BoolValue ? 1 : 0) == 1;
    }

    public void SetInt(string name, int value, object callback)
    {
        PlayerPrefs.SetInt(name, value);
        PlayerPrefs.Save();

        OnGlobalPreferenceChanged?.Invoke(name, callback);
    }

    public int GetInt(string name)
    {
        return PlayerPrefs.GetInt(name, Preferences.FirstOrDefault(x => x.Name == name && x.Type == PreferenceType.Integer).IntValue);
    }

    public void SetFloat(string name, float value, object callback)
    {
        PlayerPrefs.SetFloat(name, value);
        PlayerPrefs.Save();

        OnGlobalPreferenceChanged?.Invoke(name, callback);
    }

    public float GetFloat(string name)
    {
        return PlayerPrefs.GetFloat(name, Preferences.FirstOrDefault(x => x.Name == name && x.Type == PreferenceType.Float).FloatValue);
    }

    public void SetString(string name, string value, object callback)
    {
        PlayerPrefs.SetString(name, value);
        PlayerPrefs.Save();

        OnGlobalPreferenceChanged?.Invoke(name, callback);
    }

    public string GetString(string name)
    {
        return PlayerPrefs.GetString(name, Preferences.FirstOrDefault(x => x.Name == name && x.Type == PreferenceType.String).StringValue);
    }
}
