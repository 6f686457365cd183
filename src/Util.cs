/*
 * Lazily caches a GetComponent lookup: a null field is filled on first use, and later calls return
 * the stored reference.
 */
using UnityEngine;

public static class Util
{
    public static T GetCache<T>(this MonoBehaviour component, ref T existing)
    {
        if(existing != null) return existing;
        return existing = component.GetComponent<T>();
    }
}
