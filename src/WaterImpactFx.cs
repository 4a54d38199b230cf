/*
 * Builds a short splash at a point: Create makes a root object with an expanding LineRenderer ring
 * and ten sphere droplets as children. Over 0.68 s the ring widens with an ease-out, thins and
 * fades, then the root destroys itself and the droplets with it. OnDestroy frees the two runtime
 * materials. Each WaterDropletFx flies outward under its own gravity and shrinks to zero over a
 * lifetime of 0.36 to 0.62 s, shorter than the ring's 0.68 s.
 */
using UnityEngine;

/// <summary>
/// Small transient water consequence. It makes the deadly line readable without
/// requiring a persistent simulation or extra imported assets.
/// </summary>
public class WaterImpactFx : MonoBehaviour
{
    LineRenderer ripple;
    Material rippleMaterial;
    Material dropletMaterial;
    float age;
    const float Lifetime = 0.68f;

    public static void Create(Vector3 position)
    {
        GameObject root = new GameObject("Water Impact FX") { transform = { position = position } };
        WaterImpactFx fx = root.AddComponent<WaterImpactFx>();
        fx.BuildRipple();
        fx.BuildDroplets();
    }

    void BuildRipple()
    {
        ripple = gameObject.AddComponent<LineRenderer>();
        ripple.loop = true;
        ripple.useWorldSpace = false;
        ripple.positionCount = 36;
        ripple.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        ripple.receiveShadows = false;
        ripple.widthMultiplier = 0.13f;
        // If the shader is not found, the ring keeps its default material and rippleMaterial stays
        // null.
        Shader lineShader = Shader.Find("Sprites/Default");
        if (lineShader)
        {
            rippleMaterial = new Material(lineShader) { name = "Water Ripple (Runtime)" };
            ripple.material = rippleMaterial;
        }
        ripple.startColor = ripple.endColor = new Color(0.80f, 0.98f, 1f, 0.92f);
        UpdateRipple(0.22f, 1f);
    }

    void BuildDroplets()
    {
        Shader dropletShader = Shader.Find("Unlit/Color");
        // Falls back to Standard; with neither shader, the droplets keep the primitive's own
        // material.
        if (!dropletShader) dropletShader = Shader.Find("Standard");
        if (dropletShader)
        {
            dropletMaterial = new Material(dropletShader) { name = "Water Droplets (Runtime)" };
            dropletMaterial.color = new Color(0.68f, 0.96f, 1f, 1f);
        }

        for (int i = 0; i < 10; i++)
        {
            float angle = Random.Range(0f, Mathf.PI * 2f);
            float distance = Random.Range(0.08f, 0.42f);
            GameObject droplet = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            droplet.name = "Water Droplet";
            droplet.transform.SetParent(transform, false);
            droplet.transform.localPosition = new Vector3(Mathf.Cos(angle) * distance, 0.05f, Mathf.Sin(angle) * distance);
            float dropSize = Random.Range(0.075f, 0.16f);
            droplet.transform.localScale = Vector3.one * dropSize;
            // The sphere primitive's collider is removed so droplets don't physically interact
            // with runners or the ground.
            Destroy(droplet.GetComponent<Collider>());
            Renderer dropletRenderer = droplet.GetComponent<Renderer>();
            dropletRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            dropletRenderer.receiveShadows = false;
            // All droplets share the one runtime material.
            if (dropletMaterial) dropletRenderer.sharedMaterial = dropletMaterial;
            WaterDropletFx fx = droplet.AddComponent<WaterDropletFx>();
            float speed = Random.Range(1.15f, 2.5f);
            fx.velocity = new Vector3(Mathf.Cos(angle) * speed, Random.Range(2.2f, 3.9f), Mathf.Sin(angle) * speed);
            fx.lifetime = Random.Range(0.36f, 0.62f);
        }
    }

    void Update()
    {
        age += Time.deltaTime;
        float t = Mathf.Clamp01(age / Lifetime);
        // Ease-out: at t = 0.5, expanded = 0.75, so the radius is 0.22 + 0.75 * 1.63 ≈ 1.44.
        float expanded = 1f - Mathf.Pow(1f - t, 2f);
        UpdateRipple(Mathf.Lerp(0.22f, 1.85f, expanded), 1f - t);
        if (age >= Lifetime) Destroy(gameObject);
    }

    void UpdateRipple(float radius, float alpha)
    {
        if (!ripple) return;
        for (int i = 0; i < ripple.positionCount; i++)
        {
            // 36 points 10 degrees apart; loop closes the ring.
            float angle = i * Mathf.PI * 2f / ripple.positionCount;
            ripple.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, 0.025f, Mathf.Sin(angle) * radius));
        }
        Color c = new Color(0.80f, 0.98f, 1f, Mathf.SmoothStep(0f, 0.92f, alpha));
        ripple.startColor = ripple.endColor = c;
        ripple.widthMultiplier = Mathf.Lerp(0.04f, 0.13f, alpha);
    }

    void OnDestroy()
    {
        // Materials made with new Material are not freed with the object, so they are destroyed
        // here.
        if (rippleMaterial) Destroy(rippleMaterial);
        if (dropletMaterial) Destroy(dropletMaterial);
    }
}

public class WaterDropletFx : MonoBehaviour
{
    public Vector3 velocity;
    public float lifetime = 0.5f;
    float age;
    Vector3 startScale;

    /// <summary>
    /// Captured in Start, after WaterImpactFx has set the random size, so the shrink starts from
    /// that size.
    /// </summary>
    void Start() { startScale = transform.localScale; }

    void Update()
    {
        float dt = Time.deltaTime;
        age += dt;
        velocity += Vector3.down * 8.5f * dt;
        transform.position += velocity * dt;
        // Linear shrink; the clamp holds the scale at zero once age passes lifetime.
        transform.localScale = startScale * Mathf.Clamp01(1f - age / lifetime);
    }
}
