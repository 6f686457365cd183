/*
 * Pushes each listed float into its material every frame, in edit mode too because of
 * ExecuteAlways. Because the value is written to the Material asset itself, every renderer that
 * uses that material shows the change.
 */
using System;
using UnityEngine;

[ExecuteAlways]
public class MaterialPropertyDriver : MonoBehaviour
{
    public MaterialProperty[] Properties;

    [Serializable]
    public struct MaterialProperty
    {
        public Material Material;

        public string Name;
        public float Value;
    }

    private void Update()
    {
        for (int i = 0; i < Properties.Length; i++)
        {
            Properties[i].Material.SetFloat(Properties[i].Name, Properties[i].Value);
        }
    }
}
