/*
 * Sets a particle trail just above a baked UI position and, while turned on, spins it around that
 * point each frame at 350 degrees per second about the z axis.
 */
using UnityEngine;

public class ButtonTrailPS : MonoBehaviour
{
    public UILocationInfo parent;
    public GameObject buttonTrailPS;
    Vector3 rotatePoint;
    bool isRotating = false;
    // Use this for initialization
    void Start()
    {
        rotatePoint = parent.GetBakedPosition();
        float scaleValue = 0.55f;
        // The trail sits 0.55 units up and 1 unit along negative z from the baked position.
        buttonTrailPS.transform.position = parent.GetBakedPosition() + new Vector3(0, scaleValue, -1f);

    }

    // Update is called once per frame
    void Update()
    {
        if(isRotating)
        buttonTrailPS.transform.RotateAround(rotatePoint, new Vector3(0, 0, 1), -350 * Time.deltaTime);
    }



    public void SetTrailIsRotating(bool isRotating)
    {
        // Turning rotation on also shows the trail, and turning it off hides it.
        buttonTrailPS.SetActive(isRotating);
        this.isRotating = isRotating;
    }

}
