/*
 * Starts an asynchronous level load through LevelManager and drives the progress UI from the
 * callback it passes in. The callback returns true when LoadImmediate is set or when FinalizeLoad
 * has been called since the load began.
 */
using Eflatun.SceneReference;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadLevelMenu : MonoBehaviour {
    public LevelManager Manager;
    public SceneReference[] Levels;
    public TMP_Text CurrentlyLoading;
    public TMP_Text LoadingStageInfo;
    public Slider ProgressBar;
    public float ProgressDamping;
    public bool LoadImmediate;
    public UnityEvent OnBeginLoad;
    public UnityEvent OnLevelLoadable;

    bool _canActivate;
    float _velocity;

    public void FinalizeLoad() { _canActivate = true; }

    public void LoadLevel(int levelIndex) {
        SceneReference level = Levels[levelIndex];
        // Stops any earlier load's coroutine before a new one starts.
        StopAllCoroutines();
        OnBeginLoad.Invoke();

        // Reset so that a FinalizeLoad from an earlier load does not carry over.
        _canActivate = false;
        ProgressBar.interactable = false;
        // The scene that contains this menu is passed as the persistent scene.
        SceneReference persistentScene = SceneReference.FromScenePath(gameObject.scene.path);
        CurrentlyLoading.text = "Loading " + level.Name + " - " + Manager.GetInfo(level).Nickname;
        StartCoroutine(Manager.LoadLevelAsync(persistentScene, level, UpdateProgress));
    }

    bool UpdateProgress(float playerProgress, float levelProgress) {
        // Both values must equal exactly 1f; OnLevelLoadable is invoked on every callback in which
        // they do.
        if (playerProgress != 1f || levelProgress != 1f) {
            // Reports the stage that lags behind; when the two values are equal it shows "Loading
            // level...".
            LoadingStageInfo.text = playerProgress < levelProgress ? "Loading player..." : "Loading level...";
        }
        else {
            LoadingStageInfo.text = "Loaded";
            OnLevelLoadable.Invoke();
        }

        // Eases toward the slower of the two values, using ProgressDamping as the smoothing time;
        // for example, 0.8 and 0.4 give a target of 0.4.
        ProgressBar.normalizedValue = Mathf.SmoothDamp(ProgressBar.normalizedValue, Mathf.Min(playerProgress, levelProgress), ref _velocity, ProgressDamping);
        
        return LoadImmediate || _canActivate;
    }
}
