/*
 * Destroys its GameObject after a delay. A coroutine counts down destroyTime, then CheckAndDestroy
 * either destroys at once or first stops the listed particle systems and waits for them to die
 * out. DestroyNow is the shared last step: it spawns the optional prefab, invokes
 * destroyObjectCall and destroys the object. The destroying flag makes CheckAndDestroy run only
 * once, and the Reset/Stop methods restart or cancel the countdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AutoDestroyObject : MonoBehaviour
{
    #region public delegates

    //NOTES: delegate for destroy object call.
    public delegate void DestroyObjectCall();
    #endregion
    
    /// <summary>
    /// Seconds before CheckAndDestroy runs; ResetDestroyTimer(float) can replace it.
    /// </summary>
    public float destroyTime;
    public GameObject spawnGameObjectOnDestroy;
    /// <summary>
    /// Entries are removed as each system finishes, so the list is empty once the ramp-down ends.
    /// </summary>
    public List<ParticleSystem> rampDownPS;

    private bool destroying = false;

    private void Start()
    {
        // Stopping by name before starting keeps a single countdown running; stopping by string
        // only affects coroutines started with the same string.
        StopCoroutine("RunDestroyTimer");
        StartCoroutine("RunDestroyTimer");
    }

    private IEnumerator RunDestroyTimer()
    {
        float timer = destroyTime;
        // With destroyTime 0 or less the loop is skipped and CheckAndDestroy runs in the same
        // frame the coroutine starts.
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        CheckAndDestroy();
    }

    public void CheckAndDestroy()
    {
        if(destroying)
        {
            return;
        }
        // Set before branching, so later calls during a ramp-down return early.
        destroying = true;

        if(rampDownPS != null && rampDownPS.Count > 0)
        {
            StartCoroutine(RampDownPSAndDestroy());
        }
        else
        {
            DestroyNow();
        }
    }

    private IEnumerator RampDownPSAndDestroy()
    {
        //Ramp down all particle systems
        foreach (ParticleSystem ps in rampDownPS)
        {
            // Stopping a looping system without clearing loop would keep it emitting; both calls
            // let existing particles finish.
            ps.loop = false;
            ps.Stop();
        }

        while(rampDownPS.Count > 0)
        {
            //Iterate backwards so there are no problems with
            //removing items from the list as it is iterated
            for(int i = rampDownPS.Count - 1; i >= 0; i--)
            {
                if(rampDownPS[i].IsAlive())
                {
                    //ps is still alive, skip to next
                    continue;
                }
                else
                {
                    rampDownPS.RemoveAt(i);
                }
            }
            yield return null;
        }
        DestroyNow();
    }

    /// <summary>
    /// Calling this directly skips the destroying flag and any ramp-down.
    /// </summary>
    public void DestroyNow()
    {
        // spawn a gameobject if needed (ex: bg coin particle)
        if (spawnGameObjectOnDestroy != null)
        {
            GameObject coinPS = Instantiate(spawnGameObjectOnDestroy);
            coinPS.gameObject.transform.position = this.gameObject.transform.position;
        }

        // tell external call either callback or call event
        if (destroyObjectCall != null)
        {
            destroyObjectCall();
        }

        Destroy(this.gameObject);
    }

    public void ResetDestroyTimer(float newDestroyTime)
    {
        destroyTime = newDestroyTime;
        StopCoroutine("RunDestroyTimer");
        StartCoroutine("RunDestroyTimer");
    }

    public void ResetDestroyTimer()
    {
        StopCoroutine("RunDestroyTimer");
        StartCoroutine("RunDestroyTimer");
    }

    public void StopDestroyTimer()
    {
        StopCoroutine("RunDestroyTimer");
    }

    public DestroyObjectCall destroyObjectCall;
}
