/*
 * Turns the object about its local Y axis at speed degrees per second, independent of frame rate.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
    public float speed = 90f;
    void Update() { transform.Rotate(0f, speed * Time.deltaTime, 0f); }
}
