using UnityEngine;

/// <summary>
/// Scales from scaleFrom to scaleTo and back, then waits. Every pulsatesBetweenLongPause pulses,
/// the wait is longPauseTime instead.
/// </summary>
public class PulsateScript : MonoBehaviour 
{
    public Vector3 scaleFrom = Vector3.one;             //the unit vector to scale from
    public Vector3 scaleTo = Vector3.one;               //the unit vector to scale to
    public float pulsateTime = 0.5f;                    //how long the pulse should last
    public float waitTimeBetweenPulsate = 1.0f;         //how long until the next pulse
    public int pulsatesBetweenLongPause = 0;            //how many to do before a longer pause - use 0 if none
    public float longPauseTime = 1.0f;                  //how long the loner pause is
    private int longPauseCountDown;                     //internal count down for number of pulsates and checking for long pause

	void OnEnable ()
    {
        // Drops tweens left from an earlier enable, so the new pulse starts cleanly from
        // scaleFrom.
        LeanTween.cancel(this.gameObject);

        this.transform.localScale = scaleFrom;
        longPauseCountDown = pulsatesBetweenLongPause;

        Pulsate();
	}

    private void Pulsate()
    {
        CancelInvoke("Pulsate");
        // Each leg of the ping-pong takes half of pulsateTime.
        LeanTween.scale(this.gameObject, scaleTo, pulsateTime / 2.0f).setLoopPingPong(1).setOnComplete(() => 
            {
                float waitTime = waitTimeBetweenPulsate;
                if(pulsatesBetweenLongPause>0)
                {
                    longPauseCountDown--;
                    // With 3 the waits run short, short, long, and then the count starts over.
                    if(longPauseCountDown==0)
                    {
                        waitTime = longPauseTime;
                        longPauseCountDown = pulsatesBetweenLongPause;
                    }
                }
                Invoke("Pulsate", waitTime);
            });
    }

    void OnDisable()
    {
        // Cancelling both the pending Invoke and the tween stops a re-enable from starting a
        // second pulse chain.
        CancelInvoke("Pulsate");
        LeanTween.cancel(this.gameObject);
        this.transform.localScale = scaleFrom;
    }
}
