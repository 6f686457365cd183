/*
 * Reads an element with the index clamped to the array's bounds, so index -3 gives element 0.
 */
using System;

public static class ArrayUtility
{
    public static T ClampElement<T>(this T[] array, int index)
    {
        return array[Math.Clamp(index, 0, array.Length - 1)];
    }
}
