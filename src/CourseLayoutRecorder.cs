using System;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public sealed class CourseTransformOverride
{
    public int courseIndex;
    public string hierarchyPath;
    public Vector3 localPosition;
    public Vector3 localEulerAngles;
    public Vector3 localScale = Vector3.one;
    public bool hasActiveState;
    public bool activeSelf;
    public bool removed;

    public void ReadFrom(Transform source)
    {
        localPosition = source.localPosition;
        localEulerAngles = source.localEulerAngles;
        localScale = source.localScale;
    }

    public void ApplyTo(Transform target)
    {
        target.localPosition = localPosition;
        target.localRotation = Quaternion.Euler(localEulerAngles);
        target.localScale = localScale;
        if (removed)
        {
            target.gameObject.SetActive(false);
            return;
        }
        if (hasActiveState && target.gameObject.activeSelf != activeSelf)
        {
            target.gameObject.SetActive(activeSelf);
        }
    }

    public void ReadActiveFrom(GameObject source)
    {
        removed = false;
        hasActiveState = true;
        activeSelf = source.activeSelf;
    }

    public void MarkRemoved()
    {
        removed = true;
        hasActiveState = true;
        activeSelf = false;
    }
}

public sealed class CourseLayoutOverrides : ScriptableObject
{
    [SerializeField] private List<CourseTransformOverride> transforms = new List<CourseTransformOverride>();

    public CourseTransformOverride Find(int courseIndex, string hierarchyPath)
    {
        for (int i = 0; i < transforms.Count; i++)
        {
            CourseTransformOverride item = transforms[i];
            if (item.courseIndex == courseIndex && item.hierarchyPath == hierarchyPath)
            {
                return item;
            }
        }

        return null;
    }

    public CourseTransformOverride Add(int courseIndex, string hierarchyPath, Transform source)
    {
        CourseTransformOverride item = new CourseTransformOverride
        {
            courseIndex = courseIndex,
            hierarchyPath = hierarchyPath
        };
        item.ReadFrom(source);
        transforms.Add(item);
        return item;
    }
}

[DisallowMultipleComponent]
public sealed class CourseLayoutRecorder : MonoBehaviour
{
    private const string ResourceName = "TumbleRushCourseLayoutOverrides";
    private const string AssetPath = "Assets/Resources/" + ResourceName + ".asset";
    private readonly List<TrackedTransform> tracked = new List<TrackedTransform>();
    private Transform courseRoot;
    private CourseLayoutOverrides layout;
    private int courseIndex;
    private bool configured;
    private float nextCheck;

    private sealed class TrackedTransform
    {
        public Transform transform;
        public CourseTransformOverride state;
        public bool recordTransformChanges;
    }

    public void Configure(Transform root, int index)
    {
        if (!root)
        {
            return;
        }

        if (configured && courseRoot == root && courseIndex == index && tracked.Count > 0)
        {
            return;
        }

        courseRoot = root;
        courseIndex = index;
        layout = LoadOrCreateLayout();
        tracked.Clear();
        if (!layout)
        {
            return;
        }

        Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < transforms.Length; i++)
        {
            Transform candidate = transforms[i];
            if (candidate == root || IsRuntimeRacerOrFx(candidate))
            {
                continue;
            }

            string path = BuildStablePath(candidate);
            CourseTransformOverride state = layout.Find(index, path);
            bool continuous = IsContinuouslyAnimated(candidate);
            if (state == null)
            {
                state = layout.Add(index, path, candidate);
            }
            else
            {
                state.ApplyTo(candidate);
            }

            tracked.Add(new TrackedTransform { transform = candidate, state = state, recordTransformChanges = !continuous });
        }

        configured = true;
    }

    public void TrackAdditionalSubtree(Transform subtree)
    {
        if (!configured || !layout || !subtree || !courseRoot || !subtree.IsChildOf(courseRoot))
        {
            return;
        }

        Transform[] transforms = subtree.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < transforms.Length; i++)
        {
            Transform candidate = transforms[i];
            if (IsRuntimeRacerOrFx(candidate))
            {
                continue;
            }

            TrackedTransform existing = tracked.Find(item => item.transform == candidate);
            if (existing != null)
            {
                existing.recordTransformChanges = !IsContinuouslyAnimated(candidate);
                continue;
            }

            string path = BuildStablePath(candidate);
            CourseTransformOverride state = layout.Find(courseIndex, path);
            if (state == null)
            {
                state = layout.Add(courseIndex, path, candidate);
            }
            else
            {
                state.ApplyTo(candidate);
            }

            tracked.Add(new TrackedTransform
            {
                transform = candidate,
                state = state,
                recordTransformChanges = !IsContinuouslyAnimated(candidate)
            });
        }
    }

    private void Update()
    {
    }

    public void RecordManualTransform(Transform candidate, bool includeActiveState)
    {
    }

    public void RecordActiveStateOnly(Transform candidate)
    {
    }

    private bool IsRuntimeRacerOrFx(Transform candidate)
    {
        string name = candidate.name;
        if (name.EndsWith(" Solid Top") || name.EndsWith(" Entry Ramp") || name.EndsWith(" Exit Ramp") || name.EndsWith(" Physics Area"))
        {
            return true;
        }

        for (Transform current = candidate; current && current != courseRoot; current = current.parent)
        {
            if (current.GetComponent<Player>() ||
                current.GetComponent<OfflineRaceBot>() ||
                current.GetComponent<WaterImpactFx>() ||
                current.GetComponent<WaterDropletFx>() ||
                current.GetComponent<Animator>() ||
                current.GetComponent("ParticleSystem"))
            {
                return true;
            }

            if (current != candidate && current.GetComponent<AirVentVisual>())
            {
                return true;
            }
        }

        return candidate.GetComponent<Light>() || candidate.GetComponent<Camera>();
    }

    private bool IsContinuouslyAnimated(Transform candidate)
    {
        for (Transform current = candidate; current && current != courseRoot; current = current.parent)
        {
            if (current.GetComponent<Mover>() ||
                current.GetComponent<Spinner>() ||
                current.GetComponent<FactorySwingHammer>() ||
                current.GetComponent<FactoryCrossSpinner>() ||
                current.GetComponent<FactoryBridgeRoller>() ||
                current.GetComponent<FactoryLanePiston>() ||
                current.GetComponent<FactorySideWindZone>())
            {
                return true;
            }

            FactoryReactorFanZone fan = current.GetComponent<FactoryReactorFanZone>();
            if (fan && fan.Rotor && candidate.IsChildOf(fan.Rotor))
            {
                return true;
            }

            FactoryLaunchTurbine turbine = current.GetComponent<FactoryLaunchTurbine>();
            if (turbine && turbine.Rotor && candidate.IsChildOf(turbine.Rotor))
            {
                return true;
            }

            FactoryPunchGate gate = current.GetComponent<FactoryPunchGate>();
            if (gate && gate.IsAnimatedTransform(candidate))
            {
                return true;
            }

            FactoryDrawbridge bridge = current.GetComponent<FactoryDrawbridge>();
            if (bridge && bridge.IsLeafTransform(candidate))
            {
                return true;
            }
        }

        return false;
    }

    private string BuildStablePath(Transform target)
    {
        List<string> names = new List<string>();
        for (Transform current = target; current && current != courseRoot; current = current.parent)
        {
            int ordinal = 0;
            Transform parent = current.parent;
            if (parent)
            {
                int siblingIndex = current.GetSiblingIndex();
                for (int i = 0; i < siblingIndex; i++)
                {
                    if (parent.GetChild(i).name == current.name)
                    {
                        ordinal++;
                    }
                }
            }

            names.Add(current.name.Replace("/", "%2F") + "#" + ordinal);
        }

        names.Reverse();
        return string.Join("/", names);
    }

    private static bool HasChanged(Transform current, CourseTransformOverride state)
    {
        return (current.localPosition - state.localPosition).sqrMagnitude > 0.0000001f ||
            (current.localScale - state.localScale).sqrMagnitude > 0.0000001f ||
            Quaternion.Angle(current.localRotation, Quaternion.Euler(state.localEulerAngles)) > 0.01f;
    }

    private static CourseLayoutOverrides LoadOrCreateLayout()
    {
        return Resources.Load<CourseLayoutOverrides>(ResourceName);
    }
}
