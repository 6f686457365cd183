/*
 * Marker attribute with no data or behavior of its own; any effect comes from code that checks for
 * it.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute { }
