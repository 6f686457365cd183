/// <summary>
/// Tuning shared by every Tetherable.
/// </summary>
public static class TetherSettings
{
    /// <summary>
    /// The most a body's velocity moves toward its group's mean velocity in one physics step, in
    /// m/s.
    /// </summary>
    public static float TetherStrength = 0.5f;
}
