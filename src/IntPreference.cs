/// <summary>
/// Reads and writes a named integer preference through OptionPreferences, passing itself as the
/// sender of each change.
/// </summary>
public class IntPreference : Preference<int>
{
    public override int Value
    {
        get => Preferences.GetInt(PreferenceName);
        set => Preferences.SetInt(PreferenceName, value, this);
    }

    protected override OptionPreferences.PreferenceType PrefType => OptionPreferences.PreferenceType.Integer;
}
