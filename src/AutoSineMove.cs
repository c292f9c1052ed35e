using UnityEngine;

/// <summary>
/// Offsets the local position from where it stood at Start by sin(phase) times moveAmount.
/// </summary>
public class AutoSineMove : MonoBehaviour
{
    public float cyclesPerSecond = 1f;          //how many cycles to do every 1 second - a cycle is 1 sin wave
    public Vector3 moveAmount;
    public float timerStart = 0;            //where to start the sine wave at
    public bool onlyUsePositiveSineValues;

    private float sineTimer;
    private Vector3 startPosition;


	// Use this for initialization
	void Start ()
    {
        sineTimer = timerStart;
	    // Captured once. Any other change to localPosition is overwritten on the next frame.
	    startPosition = this.transform.localPosition;
	}
	
	// Update is called once per frame
	void Update ()
    {
        sineTimer += Mathf.PI * 2.0f * cyclesPerSecond * Time.deltaTime;
        // Signed: swings from -moveAmount to +moveAmount. Positive-only: moves from the start out
        // to +moveAmount and back, twice per cycle.
        this.transform.localPosition = startPosition + (onlyUsePositiveSineValues ? Mathf.Abs(Mathf.Sin(sineTimer)) : Mathf.Sin(sineTimer)) * moveAmount;
	}

    public void Reset()
    {
        sineTimer = timerStart;
    }
}
