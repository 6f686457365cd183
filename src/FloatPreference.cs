/// <summary>
/// Reads and writes a named float preference through OptionPreferences, passing itself as the
/// sender of each change.
/// </summary>
public class FloatPreference : Preference<float>
{
    public override float Value
    {
        get => Preferences.GetFloat(PreferenceName);
        set => Preferences.SetFloat(PreferenceName, value, this);
    }

    protected override OptionPreferences.PreferenceType PrefType => OptionPreferences.PreferenceType.Float;
}
