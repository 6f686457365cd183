using System;
using System.Collections;
using Eflatun.SceneReference;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Knows the game's scenes and loads a level, with the player scene, beside the persistent scene.
/// </summary>
[CreateAssetMenu]
public class LevelManager : ScriptableObject
{
    [Serializable]
    public struct LevelInfo
    {
        public SceneReference Scene;
        public string Nickname;
    }

    public SceneReference MainMenuScene;
    public SceneReference PlayerScene;
    public LevelInfo[] Levels;

    /// <summary>
    /// A level that is not listed gives a default info with no nickname.
    /// </summary>
    public LevelInfo GetInfo(SceneReference level)
    {
        return Array.Find(Levels, x => x.Scene.Path == level.Path);
    }

    /// <summary>
    /// Unloads every scene but the persistent one, then loads the player scene and the level
    /// together. progress gets both stages scaled to 0..1 each frame and lets them activate once it
    /// returns true.
    /// </summary>
    public IEnumerator LoadLevelAsync(SceneReference persistentScene, SceneReference level, Func<float, float, bool> progress)
    {
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (scene.path != persistentScene.Path)
                yield return SceneManager.UnloadSceneAsync(scene);
        }

        AsyncOperation playerLoad = SceneManager.LoadSceneAsync(PlayerScene.Path, LoadSceneMode.Additive);
        AsyncOperation levelLoad = SceneManager.LoadSceneAsync(level.Path, LoadSceneMode.Additive);
        playerLoad.allowSceneActivation = false;
        levelLoad.allowSceneActivation = false;

        while (!playerLoad.isDone || !levelLoad.isDone)
        {
            // Loading holds at 0.9 until activation is allowed, so 0.9 counts as fully loaded.
            bool activate = progress(Mathf.Clamp01(playerLoad.progress / 0.9f), Mathf.Clamp01(levelLoad.progress / 0.9f));
            playerLoad.allowSceneActivation = activate;
            levelLoad.allowSceneActivation = activate;
            yield return null;
        }

        SceneManager.SetActiveScene(SceneManager.GetSceneByPath(level.Path));
    }

    public void QuitToMenu()
    {
        SceneManager.LoadScene(MainMenuScene.Path);
    }
}
