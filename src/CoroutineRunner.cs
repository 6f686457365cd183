/*
 * Gives code that has no MonoBehaviour of its own static methods to start and stop coroutines. The
 * first call creates a persistent GameObject that hosts a CoroutineRunner, and later calls reuse
 * it.
 */
using System.Collections;
using UnityEngine;

public class CoroutineRunner : MonoBehaviour
{
    private static MonoBehaviour _instance;

    private static MonoBehaviour Instance
    {
        get
        {
            // Unity's null check is also true for a destroyed component, so a new runner is built
            // if the old one was destroyed.
            if (_instance == null)
            {
                var obj = new GameObject(nameof(CoroutineRunner));
                DontDestroyOnLoad(obj);
                // Keeps the helper out of saved scenes and uneditable in the Inspector.
                obj.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
                _instance = obj.AddComponent<CoroutineRunner>();
            }

            return _instance;
        }
    }

    public static Coroutine StartCoroutine(IEnumerator coroutine)
    {
        return Instance.StartCoroutine(coroutine);
    }

    public static void StopCoroutine(Coroutine coroutine)
    {
        Instance.StopCoroutine(coroutine);
    }

    public static void StopAllCoroutines()
    {
        Instance.StopAllCoroutines();
    }
}
