/*
 * Turns a grounded runner's movement into footsteps: dust puffs and, when AudioEnabled, short
 * generated step sounds. A caller reports each frame's motion through RecordMotion. LateUpdate
 * then cues a step from the animator's Run cycle or from distance travelled, and raycasts down
 * from a foot to find the ground. The contact goes to RunnerFootstepEffects.Emit, which creates
 * one shared effects object on demand. That object emits particles near the camera and gives bot
 * sounds to a small pool of voices.
 */
#nullable disable
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

/// <summary>
/// Order 120 runs this LateUpdate after scripts with lower order values. A step is considered only
/// when RecordMotion was called in the same frame.
/// </summary>
[DefaultExecutionOrder(120)]
public sealed class RunnerFootsteps : MonoBehaviour
{
    readonly RaycastHit[] hits = new RaycastHit[12];
    Player player;
    CharacterController body;
    Animator cachedAnimator;
    Transform leftFoot;
    Transform rightFoot;
    int motionFrame = -1;
    Vector3 motion;
    bool eligible;
    float distance;
    /// <summary>
    /// Half-cycle index last seen in the Run state, or -1 when none is tracked, which switches
    /// cueing to distance.
    /// </summary>
    int lastHalfCycle = -1;
    float lastStep = -10f;
    bool alternate;

    public int StepCount { get; private set; }
    public Vector3 LastContact { get; private set; }

    void Awake()
    {
        player = GetComponent<Player>();
        body = GetComponent<CharacterController>();
    }

    public void RecordMotion(Vector3 intent, Vector3 displacement, bool grounded)
    {
        motionFrame = Time.frameCount;
        displacement.y = 0f;
        motion = displacement;
        // A frame qualifies when it is grounded, the intent magnitude exceeds .1, the horizontal
        // speed exceeds .45 units per second and the frame moved under 2 units. For example, .05
        // units in .016 s is 3.1 units per second.
        eligible = grounded && intent.sqrMagnitude > .01f && Time.deltaTime > 0f &&
                   displacement.magnitude / Time.deltaTime > .45f && displacement.magnitude < 2f;
    }

    void LateUpdate()
    {
        if (!player || !player.isActiveAndEnabled || !body || !body.enabled ||
            !player.MovementEnabled || player.InVentTransfer || player.QualifiedPlace > 0 ||
            Time.timeScale <= 0f || motionFrame != Time.frameCount || !eligible || !player.IsGrounded)
        {
            // Clearing the distance and the half-cycle here keeps a stride from completing across
            // a stop.
            distance = 0f;
            lastHalfCycle = -1;
            return;
        }

        // Foot bones are fetched again only when the player's animator changes. A non-humanoid or
        // invalid avatar leaves both feet null.
        if (cachedAnimator != player.animator)
        {
            cachedAnimator = player.animator;
            leftFoot = rightFoot = null;
            if (cachedAnimator && cachedAnimator.isHuman && cachedAnimator.avatar && cachedAnimator.avatar.isValid)
            {
                leftFoot = cachedAnimator.GetBoneTransform(HumanBodyBones.LeftFoot);
                rightFoot = cachedAnimator.GetBoneTransform(HumanBodyBones.RightFoot);
            }
            lastHalfCycle = -1;
        }

        distance += motion.magnitude;
        bool cue = false;
        if (cachedAnimator && cachedAnimator.isActiveAndEnabled && cachedAnimator.runtimeAnimatorController)
        {
            AnimatorStateInfo state = cachedAnimator.GetCurrentAnimatorStateInfo(0);
            if (state.IsName("Run"))
            {
                // normalizedTime keeps growing across loops, so half advances every half cycle:
                // .49 to .51 moves it from 0 to 1 and cues a step. The first frame in Run only
                // records the value.
                int half = Mathf.FloorToInt(state.normalizedTime * 2f);
                cue = lastHalfCycle >= 0 && half != lastHalfCycle;
                lastHalfCycle = half;
            }
            else lastHalfCycle = -1;
        }
        // Without a tracked Run state, a step is cued every 1.65 units travelled.
        if (lastHalfCycle < 0) cue = distance >= 1.65f;
        // Steps need at least .18 units and .16 s between them, which caps the rate at about six
        // per second.
        if (!cue || distance < .18f || Time.time - lastStep < .16f) return;
        distance = 0f;
        lastStep = Time.time;
        alternate = !alternate;

        // The lower foot is taken as the planted one. Without both bones, the ray starts .22 units
        // to alternating sides of the centre.
        Transform foot = leftFoot && rightFoot ? (leftFoot.position.y <= rightFoot.position.y ? leftFoot : rightFoot) : null;
        Vector3 origin = foot ? foot.position : transform.position + transform.right * (alternate ? .22f : -.22f);
        // Starting at the controller's centre height, the ray reaches .35 units below the bottom
        // of its bounds.
        origin.y = body.bounds.center.y;
        int count = Physics.RaycastNonAlloc(origin, Vector3.down, hits, body.bounds.extents.y + .35f,
                                            ~0, QueryTriggerInteraction.Ignore);
        int selected = -1;
        float closest = Mathf.Infinity;
        for (int i = 0; i < count; ++i)
        {
            // Keeps the nearest hit whose normal is within 60 degrees of up and whose collider has
            // no Player among its parents, so runners never land on a runner.
            if (hits[i].normal.y > .5f && !hits[i].collider.GetComponentInParent<Player>() && hits[i].distance < closest)
            {
                selected = i;
                closest = hits[i].distance;
            }
        }
        // With no ground hit nothing is emitted, though distance and step timing were already
        // reset.
        if (selected < 0) return;

        LastContact = hits[selected].point;
        StepCount++;
        RunnerFootstepEffects.Emit(player, LastContact, hits[selected].normal, motion.normalized, StepCount);
    }
}

public sealed class RunnerFootstepEffects : MonoBehaviour
{
    [Range(0f, 1f)] public float humanVolume = .26f;
    [Range(0f, 1f)] public float botVolume = .065f;
    [Min(1f)] public float botAudioDistance = 12f;
    [Min(1f)] public float particleDistance = 24f;
    /// <summary>
    /// Single shared instance: Awake destroys any later copy, and ResetStatics clears it at startup
    /// before scenes load.
    /// </summary>
    static RunnerFootstepEffects instance;
    /// <summary>
    /// Voice 0 plays the human runner's steps without spatialisation. Voices 1 to 4 are 3D, are
    /// shared by bots, and each stays busy until its busy time in unscaled seconds.
    /// </summary>
    readonly AudioSource[] voices = new AudioSource[5];
    readonly float[] busy = new float[5];
    readonly AudioClip[] clips = new AudioClip[3];
    ParticleSystem puffs;
    Material material;

    public int SoundCount { get; private set; }
    public int PuffCount { get; private set; }
    public ParticleSystem Puffs { get { return puffs; } }

    public static bool AudioEnabled { get { return false; } }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatics() { instance = null; }

    void Awake()
    {
        if (instance && instance != this) { Destroy(gameObject); return; }
        instance = this;

        if (AudioEnabled)
        {
            for (int i = 0; i < 3; ++i) clips[i] = MakeSoleSound(i);
            for (int i = 0; i < 5; ++i)
            {
                GameObject child = new GameObject(i == 0 ? "Human steps" : "Nearby steps " + i);
                child.transform.SetParent(transform, false);
                var src = child.AddComponent<AudioSource>();
                src.playOnAwake = false; src.loop = false;
                src.spatialBlend = i == 0 ? 0f : 1f;
                src.rolloffMode = AudioRolloffMode.Linear;
                src.minDistance = 1.5f;
                src.maxDistance = botAudioDistance;
                src.dopplerLevel = 0f; src.reverbZoneMix = 0f;
                src.priority = i == 0 ? 80 : 180;
                voices[i] = src;
            }
        }

        GameObject puffObject = new GameObject("Soft foot puffs");
        puffObject.transform.SetParent(transform, false);
        puffs = puffObject.AddComponent<ParticleSystem>();
        // With emission and shape off, particles appear only through Emit calls. World simulation
        // leaves each puff where it was placed.
        puffs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = puffs.main;
        main.playOnAwake = false; main.loop = true;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 256; main.startSpeed = new ParticleSystem.MinMaxCurve(0f);
        main.startLifetime = new ParticleSystem.MinMaxCurve(.32f);
        main.startSize = new ParticleSystem.MinMaxCurve(.2f);
        main.gravityModifier = new ParticleSystem.MinMaxCurve(0f);
        puffs.useAutoRandomSeed = false; puffs.randomSeed = 382741u;
        var emission = puffs.emission; emission.enabled = false;
        var shape = puffs.shape; shape.enabled = false;
        var size = puffs.sizeOverLifetime;
        size.enabled = true;
        // Puffs grow from .35 to full size at 45% of their life and reach 1.25 by the end. Alpha
        // rises to .68 at 12% and fades to zero.
        size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, .35f), new Keyframe(.45f, 1f), new Keyframe(1f, 1.25f)));
        var color = puffs.colorOverLifetime;
        color.enabled = true;
        Gradient gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                         new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(.68f, .12f), new GradientAlphaKey(0f, 1f) });
        color.color = gradient;

        // Optional shader from Resources/FootstepPuff; without it the puffs are not rendered.
        Shader puffShader = Resources.Load<Shader>("FootstepPuff");
        if (puffShader) { material = new Material(puffShader); material.name = "Eltavan original soft puff"; }
        ParticleSystemRenderer rendering = puffs.GetComponent<ParticleSystemRenderer>();
        rendering.sharedMaterial = material;
        rendering.renderMode = ParticleSystemRenderMode.Billboard;
        rendering.shadowCastingMode = ShadowCastingMode.Off; rendering.receiveShadows = false;
        rendering.enabled = material != null;
        puffs.Play();
    }

    public static void Emit(Player runner, Vector3 point, Vector3 normal,
                            Vector3 direction, int sequence)
    {
        // Steps are dropped for inactive, immobile or airborne runners, during InVentTransfer,
        // when QualifiedPlace is above zero, and while time is stopped.
        if (!runner || !runner.isActiveAndEnabled || !runner.MovementEnabled ||
            !runner.IsGrounded || Time.timeScale <= 0f || runner.InVentTransfer ||
            runner.QualifiedPlace > 0) return;
        // AddComponent runs Awake at once, which sets instance before the next line uses it.
        if (!instance) new GameObject("Runner footstep effects").AddComponent<RunnerFootstepEffects>();
        instance.EmitStep(runner, point, normal, direction, sequence);
    }

    void EmitStep(Player runner, Vector3 point, Vector3 normal, Vector3 direction, int sequence)
    {
        Camera view = Camera.main;
        // Squared distance to the camera is infinite without a camera, so then no puffs appear and
        // bot steps stay silent.
        float toCamera = view ? (view.transform.position - point).sqrMagnitude : Mathf.Infinity;
        if (material && toCamera <= particleDistance * particleDistance)
        {
            // across is perpendicular to both the surface normal and the travel direction, giving
            // a sideways axis for spreading the puffs.
            Vector3 across = Vector3.Cross(normal, direction).normalized;
            for (int i = 0; i < 3; ++i)
            {
                // The three puffs sit at -.045, .05 and .005 along across, at heights .055 to .091
                // and 0 to .05 behind. They drift up and backward, with lifetimes .26 to .33 s and
                // sizes .22 to .29.
                float lateral = i == 1 ? .05f : (i == 0 ? -.045f : .005f);
                ParticleSystem.EmitParams emitted = new ParticleSystem.EmitParams
                {
                    position = point + normal * (.055f + i * .018f) + across * lateral
                               - direction * (.025f * i),
                    velocity = normal * (.16f + i * .045f) - direction * (.22f + i * .06f)
                               + across * lateral * .4f,
                    startLifetime = .26f + i * .035f,
                    startSize = .22f + i * .035f,
                    startColor = new Color(.96f, .96f, .92f, .72f),
                    randomSeed = (uint)(sequence * 7 + i + 1)
                };
                puffs.Emit(emitted, 1); PuffCount++;
            }
        }

        if (!AudioEnabled || AudioListener.pause || AudioListener.volume <= 0f) return;
        int slot = 0;
        // Human steps always use voice 0. A bot step needs the camera within botAudioDistance and
        // takes the first free bot voice, or is dropped when all four are busy.
        if (runner.IsBot)
        {
            if (toCamera > botAudioDistance * botAudioDistance) return;
            slot = -1;
            for (int i = 1; i < voices.Length; ++i)
                if (Time.unscaledTime >= busy[i]) { slot = i; break; }
            if (slot < 0) return;
        }
        AudioSource voice = voices[slot];
        voice.transform.position = point;
        voice.clip = clips[sequence % clips.Length];
        voice.volume = runner.IsBot ? botVolume : humanVolume;
        // sequence picks one of three clips and one of four pitches: .98, .995, 1.01 or 1.025. The
        // voice stays busy for the clip length divided by pitch, because a higher pitch plays
        // faster.
        voice.pitch = .98f + (sequence % 4) * .015f;
        voice.maxDistance = botAudioDistance;
        busy[slot] = Time.unscaledTime + voice.clip.length / voice.pitch;
        voice.Play(); SoundCount++;
    }

    void Update()
    {
        // While time is stopped or audio is paused, every voice is stopped and marked free, so no
        // old busy time blocks bots on resume.
        if (Time.timeScale > 0f && !AudioListener.pause) return;
        for (int i = 0; i < voices.Length; ++i)
        {
            if (voices[i]) voices[i].Stop();
            busy[i] = 0f;
        }
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
        // The clips and the material are created at runtime, so they are destroyed explicitly
        // here.
        foreach (AudioClip clip in clips) if (clip) Destroy(clip);
        if (material) Destroy(material);
    }

    static AudioClip MakeSoleSound(int variant)
    {
        // 144 samples = 6ms.
        float[] data = new float[72 * 48];
        // Each variant seeds its own linear congruential generator, whose top 24 bits give white
        // noise in [-1, 1]. The 3456 samples last .144 s at 24000 Hz.
        uint seed = (uint)(14519 + variant * 9173);
        float low = 0f, mid = 0f, softLow = 0f, first = 0f, second = 0f;
        float grain = .8f, level = .8f, peak = 0f;
        double energy = 0.0;
        for (int i = 0; i < data.Length; ++i)
        {
            float time = i / 24000f; float progress = (float)i / (data.Length - 1);
            seed = seed * 1664525u + 1013904223u;
            float white = ((seed >> 8) / 16777215f) * 2f - 1f;
            // These are chained one-pole low-pass filters. Below, mid - softLow and first - second
            // act as two band-pass layers.
            low += (.34f + variant * .012f) * (white - low);
            mid += .3f * (low - mid);
            softLow += .075f * (mid - softLow);
            first += .14f * (white - first);
            second += .045f * (first - second);
            // Every 144 samples a new loudness target between .75 and 1 is drawn, and grain eases
            // toward it.
            if (i % 144 == 0) level = .75f + .25f * ((white + 1f) * .5f);
            grain += .012f * (level - grain);
            // body rises over the first 21 ms, plus 1 ms per variant, and fades from 26 to 105 ms.
            // groundMass adds a weaker bump that rises from 41 to 64 ms and falls from 69 to 144
            // ms. fade silences the last 14%.
            float body = Mathf.SmoothStep(0f, 1f, time / (.021f + variant * .001f)) *
                         (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.026f, .105f, time)));
            float groundMass = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.041f, .064f, time)) *
                               (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.069f, .144f, time)));
            float fade = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.86f, 1f, progress));
            data[i] = ((mid - softLow) * .82f + (first - second) * .18f) *
                      (body + groundMass * .32f) * grain * fade;
            peak = Mathf.Max(peak, Mathf.Abs(data[i])); energy += data[i] * data[i];
        }
        float rms = (float)Math.Sqrt(energy / data.Length);
        // Gain is the smaller of the two values that would set RMS to .048 and peak to .22, so
        // neither is exceeded; the .00001 floor avoids dividing by zero. Example: RMS .1 and peak
        // .3 give min(.48, .73) = .48.
        float normalization = Mathf.Min(.048f / Mathf.Max(rms, .00001f),
                                        .22f / Mathf.Max(peak, .00001f));
        for (int i = 0; i < data.Length; ++i) data[i] *= normalization;
        AudioClip clip = AudioClip.Create("Eltavan Original - Soft Ground V3 " + variant,
                                          data.Length, 1, 24000, false);
        clip.SetData(data, 0);
        return clip;
    }
}
