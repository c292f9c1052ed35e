using UnityEngine;

public class AutoRotate : MonoBehaviour
{

    public Vector3 rotation;
    // Update is called once per frame
    void Update()
    {
        // rotation is degrees per second per axis. Scaling by deltaTime makes the speed frame-rate
        // independent.
        this.transform.Rotate(rotation * Time.deltaTime);
    }
}
