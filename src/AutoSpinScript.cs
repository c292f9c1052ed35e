/*
 * Spins the object by writing its local Euler angles every frame, with spinSpeed given in
 * revolutions per second per axis.
 */
using UnityEngine;

public class AutoSpinScript : MonoBehaviour 
{
	public Vector3 spinSpeed = new Vector3(1, 0, 0);
	
	private Vector3 curRotation = new Vector3(0,0,0);

	// Use this for initialization
	void Start () {
		curRotation = this.transform.localEulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
		// Example: spinSpeed.x 0.5 and deltaTime 0.02 add 0.5 × 0.02 × 360 = 3.6 degrees.
		curRotation.x = curRotation.x + (Time.deltaTime * spinSpeed.x) * 360f;
		curRotation.y = curRotation.y + (Time.deltaTime * spinSpeed.y) * 360f;
		curRotation.z = curRotation.z + (Time.deltaTime * spinSpeed.z) * 360f;
		
		//limit to 0..360
		if(curRotation.x > 360)
		{
			// Only one 360 step is applied per frame, so 361 becomes 1 and -5 becomes 355.
			curRotation.x -= 360;
		}
		else if(curRotation.x < 0)
		{
			curRotation.x = 360 + curRotation.x;
		}
		if(curRotation.y > 360)
		{
			curRotation.y -= 360;
		}
		else if(curRotation.y < 0)
		{
			curRotation.y = 360 + curRotation.y;
		}
		if(curRotation.z > 360)
		{
			curRotation.z -= 360;
		}
		else if(curRotation.z < 0)
		{
			curRotation.z = 360 + curRotation.z;
		}
		
		this.transform.localEulerAngles = curRotation;
	}
}
