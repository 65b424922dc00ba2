/*
 * Spins the object around its z axis at rotationSpeed degrees per second.
 */
using UnityEngine;

public class MapCompass : MonoBehaviour
{
    public float rotationSpeed = 1f;

    void LateUpdate()
    {
        Vector3 euler = transform.eulerAngles;
        // The angle is computed from total time rather than added per frame. With speed 1 at 400
        // s, Repeat gives 40 degrees.
        euler.z = Mathf.Repeat(Time.time * rotationSpeed, 360f);
        transform.eulerAngles = euler;
    }
}
