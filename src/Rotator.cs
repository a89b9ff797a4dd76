using UnityEngine;

public class Rotator : MonoBehaviour
{
    public Vector3 rotationSpeed = new Vector3(1, 1, 1);
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Rotates by rotationSpeed degrees every frame, so the turn speed depends on frame rate.
        transform.Rotate(rotationSpeed);
    }
}
