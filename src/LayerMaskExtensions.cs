/*
 * True when the layer's bit is set in the mask; layer 3 needs the bit valued 8.
 */
using UnityEngine;

public static class LayerMaskExtensions
{
    public static bool Contains(this LayerMask mask, int layer) => mask.value == (mask.value | (1 << layer));
}
