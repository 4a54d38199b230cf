/*
 * Swings the object along axis around its start position by sin(time * speed + phase) * distance,
 * so a unit axis moves it ±distance.
 */
using UnityEngine;

public class Mover : MonoBehaviour
{
    public Vector3 axis;
    public float distance = 5f;
    public float speed = 1f;
    public float phase;
    private Vector3 origin;

    /// <summary>
    /// Origin is taken once at Start, so later external moves are overwritten.
    /// </summary>
    void Start() { origin = transform.position; }

    void Update()
    {
        transform.position = origin + axis * Mathf.Sin(Time.time * speed + phase) * distance;
    }
}
