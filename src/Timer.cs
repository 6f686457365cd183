/*
 * Runs a countdown from Start and again whenever StartTimer is called. When it ends, it may fire
 * OnTimerComplete by chance and, if Loop is set, schedules another round.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Timer : MonoBehaviour
{
    public float Time;
    public bool Loop;
    public float RandomEventChance;
    
    public UnityEvent OnTimerComplete;
    
    private IEnumerator Start()
    {
        yield return StartTimer_Routine();
    }

    public void StartTimer()
    {
        // Stopping all coroutines cancels any countdown in progress, so calling this restarts from
        // the full Time.
        StopAllCoroutines();
        StartCoroutine(StartTimer_Routine());
    }

    private IEnumerator StartTimer_Routine()
    {
        yield return new WaitForSeconds(Time);

        // Random event time
        if (Random.value < RandomEventChance)
        {
            OnTimerComplete.Invoke();
        }
        
        // Loop time
        if (Loop)
        {
            // Each loop starts a fresh routine, and this one ends.
            StartCoroutine(StartTimer_Routine());
        }
    }
}
