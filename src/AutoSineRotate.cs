using UnityEngine;

public class AutoSineRotate : MonoBehaviour
{
    public float cyclesPerSecond = 1f;          //how many cycles to do every 1 second - a cycle is 1 sin wave
    public Vector3 rotateAmount;
    public float timerStart = 0;            //where to start the sine wave at
    public bool onlyUsePositiveSineValues;

    private float sineTimer;
    private Vector3 startRotation;


	// Use this for initialization
	void Start ()
    {
        sineTimer = timerStart;
	    // Captured once as Euler angles. The per-frame offset is added to these in degrees.
	    startRotation = this.transform.localRotation.eulerAngles;
	}
	
	// Update is called once per frame
	void Update ()
    {
        sineTimer += Mathf.PI * 2.0f * cyclesPerSecond * Time.deltaTime;
        // Rebuilt from the start angles every frame rather than accumulated, so the rotation never
        // drifts.
        this.transform.localRotation = Quaternion.Euler(startRotation + (onlyUsePositiveSineValues ? Mathf.Abs(Mathf.Sin(sineTimer)) : Mathf.Sin(sineTimer)) * rotateAmount);
	}

    public void Reset()
    {
        sineTimer = timerStart;
    }
}
