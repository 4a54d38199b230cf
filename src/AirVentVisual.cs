/*
 * Animates vent rings rising, pulsing and spinning on a loop, scaling each one from the localScale
 * it had at Start.
 */
using UnityEngine;

public sealed class AirVentVisual : MonoBehaviour
{
    public Transform[] rings;
    public float speed = 1.05f;
    private Vector3[] baseScales;

    private void Start()
    {
        if (rings == null) rings = new Transform[0];
        baseScales = new Vector3[rings.Length];
        for (int i = 0; i < rings.Length; i++) if (rings[i]) baseScales[i] = rings[i].localScale;
    }

    private void Update()
    {
        if (rings == null || baseScales == null) return;
        for (int i = 0; i < rings.Length; i++)
        {
            Transform ring = rings[i];
            if (!ring) continue;
            // Staggers the rings evenly across one cycle: with three rings at time zero the phases
            // are 0, 1/3 and 2/3.
            float phase = Mathf.Repeat(Time.time * speed + i / (float)Mathf.Max(1, rings.Length), 1f);
            // The sine peaks mid-rise and is zero at the wrap, so rings are smallest when they
            // jump back down.
            float eased = Mathf.Sin(phase * Mathf.PI);
            ring.localPosition = new Vector3(0f, .85f + phase * 3.15f, 0f);
            ring.localScale = baseScales[i] * Mathf.Lerp(.68f, 1.18f, eased);
            ring.Rotate(0f, (35f + i * 12f) * Time.deltaTime, 0f, Space.Self);
        }
    }
}
