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
        Vector3 pos = transform.position - prevPos;
        if (pos != Vector3.zero)
        {
            float angle = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg;
            angle -= 90;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        prevPos = transform.position;
    }
}
