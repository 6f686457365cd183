/// <summary>
/// Reads and writes a named string preference through OptionPreferences, passing itself as the
/// sender of each change.
/// </summary>
public class StringPreference : Preference<string>
{
    public override string Value
    {
        get => Preferences.GetString(PreferenceName);
        set => Preferences.SetString(PreferenceName, value, this);
    }

    protected override OptionPreferences.PreferenceType PrefType => OptionPreferences.PreferenceType.String;
}
