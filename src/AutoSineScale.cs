using UnityEngine;

public class AutoSineScale : MonoBehaviour
{

    public float cyclesPerSecond = 1f;          //how many cycles to do every 1 second - a cycle is 1 sin wave
    public Vector3 scaleAmount;
    public float timerStart = 0;        //where to start the sine wave at
    public bool onlyUsePositiveSineValues;

    private float sineTimer;
    private Vector3 startScale;

	// Use this for initialization
	void Start ()
    {
        sineTimer = timerStart;
	    startScale = this.transform.localScale;
	}
	
	// Update is called once per frame
	void Update ()
    {
        sineTimer += Mathf.PI * 2.0f * cyclesPerSecond * Time.deltaTime;
        // Added, not multiplied. Start (1,1,1) with scaleAmount (0.2,0.2,0) swings x and y between
        // 0.8 and 1.2.
        this.transform.localScale = startScale + (onlyUsePositiveSineValues ? Mathf.Abs(Mathf.Sin(sineTimer)) : Mathf.Sin(sineTimer)) * scaleAmount;
	}

    public void Reset()
    {
        sineTimer = timerStart;
    }
}
