using System;
using UnityEngine;

/// <summary>
/// The icon shown for one control of a device layout.
/// </summary>
[Serializable]
public struct InputIconMapping
{
    public string Path;
    public Sprite Icon;
}
