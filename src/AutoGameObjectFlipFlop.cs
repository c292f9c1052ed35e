/*
 * Swaps which of two GameObjects is active at random intervals between minFlipTime and maxFlipTime
 * seconds, driven by a countdown in Update.
 */
using UnityEngine;

public class AutoGameObjectFlipFlop : MonoBehaviour
{
    public float minFlipTime = 0.1f;
    public float maxFlipTime = 0.35f;
    public GameObject flipGO;
    public GameObject flopGO;

    private float flipTimer;
    private bool flipflop;

	// Use this for initialization
	void Start ()
    {
        flipTimer = UnityEngine.Random.Range(minFlipTime, maxFlipTime);
        // flipflop starts false, so the first call shows flopGO and hides flipGO.
        FlipFlop();
	}
	
	// Update is called once per frame
	void Update ()
    {
        flipTimer -= Time.deltaTime;
        if(flipTimer < 0)
        {
            flipTimer = UnityEngine.Random.Range(minFlipTime, maxFlipTime);
            FlipFlop();
        }
	}

    private void FlipFlop()
    {
        flipGO.SetActive(flipflop);
        flopGO.SetActive(!flipflop);
        flipflop = !flipflop;
    }
}
