using UnityEngine;

/**
 * makes the sprite fade in and out using a Sine function
 */
public class AutoSineFadeSprite : MonoBehaviour {
	
	public tk2dBaseSprite fadeSprite;
	public float cyclesPerSecond = 1f;			//how many cycles to do every 1 second - a cycle is 1 sin wave
	public float minAlpha = 0f;
	public float maxAlpha = 1f;
	public float timerStart = 0;

	private float timer;
	
	void Awake() {
		if(fadeSprite == null) {
			fadeSprite = gameObject.GetComponent<tk2dSprite>();
		}
	}
	
	void Start()
	{
        timer = timerStart;
	}
	
	// Update is called once per frame
	void Update () {
		if(fadeSprite != null)
		{
            // Phase in radians, 2π per cycle. At cyclesPerSecond 1 it grows by about 6.28 each
            // second.
            timer += Time.deltaTime * (2 * Mathf.PI * cyclesPerSecond);
			Color c = fadeSprite.color;	
            // |sin| repeats every π, so alpha peaks twice per cycle. Phase 0 gives maxAlpha and
            // π/2 gives minAlpha.
            c.a = minAlpha + (1 - Mathf.Abs(Mathf.Sin(timer))) * (maxAlpha - minAlpha);
			fadeSprite.color = c;
		}
	}

    public void Reset()
    {
        // Goes back to phase 0, not to timerStart.
        timer = 0;
    }
}
