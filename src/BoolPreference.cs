/// <summary>
/// Reads and writes a named boolean preference through OptionPreferences, passing itself as the
/// sender of each change.
/// </summary>
public class BoolPreference : Preference<bool>
{
    public override bool Value
    {
        get => Preferences.GetBool(PreferenceName);
        set => Preferences.SetBool(PreferenceName, value, this);
    }

    protected override OptionPreferences.PreferenceType PrefType => OptionPreferences.PreferenceType.Boolean;
}
