/*
 * Each frame, turns the object to face its direction of movement, and keeps the last rotation
 * while it is still.
 */
using UnityEngine;

public class UIRotator : MonoBehaviour
{
    Vector3 prevPos;
    // Use this for initialization
    void Start()
    {
        prevPos = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 delta = transform.position - prevPos;
        if (delta != Vector3.zero)
        {
            float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
            // Atan2 measures from the +x axis; subtracting 90 lines the object's up axis with the
            // movement.
            angle -= 90;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        prevPos = transform.position;
    }
}
