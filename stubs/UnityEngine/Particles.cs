// Stand-in for the game engine (headless): ParticleSystem with module handles writing back into the system, its renderer and enums.
using System;

namespace UnityEngine
{
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        // Module state lives in the system so struct handles and copies all write to the same place.
        internal bool MainLoop = true, MainPlayOnAwake = true;
        internal int MainMaxParticles = 1000;
        internal ParticleSystemSimulationSpace MainSimulationSpace = ParticleSystemSimulationSpace.Local;
        internal MinMaxCurve MainGravityModifier = new MinMaxCurve(0f), MainStartLifetime = new MinMaxCurve(5f),
            MainStartSize = new MinMaxCurve(1f), MainStartSpeed = new MinMaxCurve(5f);
        internal bool EmissionEnabled = true, ShapeEnabled = true, ColorEnabled, SizeEnabled;
        internal MinMaxGradient ColorGradient;
        internal MinMaxCurve SizeCurve = new MinMaxCurve(1f);
        internal bool Playing, Stopped;
        internal int ParticleCount, EmitCount;
        internal EmitParams LastEmit;

        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

        public void Play() { Playing = true; Stopped = false; }
        /// <summary>
        /// withChildren is ignored and only this system's flags change, whereas Unity also stops
        /// child particle systems when it is true. Nothing later lowers ParticleCount after
        /// StopEmitting, while in Unity the remaining particles die out over their lifetime.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            Playing = false; Stopped = true;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ParticleCount = 0;
        }
        /// <summary>
        /// No particles are simulated. Emit only keeps the last parameters, adds to EmitCount and
        /// raises ParticleCount up to maxParticles. Unlike Unity, the count never falls as particle
        /// lifetimes run out. A count of zero or less changes nothing.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            if (count <= 0) return;
            LastEmit = emitParams; EmitCount += count;
            ParticleCount = Math.Min(MainMaxParticles, ParticleCount + count);
        }

        public struct MainModule
        {
            private readonly ParticleSystem s;
            internal MainModule(ParticleSystem system) { s = system; }
            public MinMaxCurve gravityModifier { get { return s.MainGravityModifier; } set { s.MainGravityModifier = value; } }
            public bool loop { get { return s.MainLoop; } set { s.MainLoop = value; } }
            public int maxParticles { get { return s.MainMaxParticles; } set { s.MainMaxParticles = value; } }
            public bool playOnAwake { get { return s.MainPlayOnAwake; } set { s.MainPlayOnAwake = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.MainSimulationSpace; } set { s.MainSimulationSpace = value; } }
            public MinMaxCurve startLifetime { get { return s.MainStartLifetime; } set { s.MainStartLifetime = value; } }
            public MinMaxCurve startSize { get { return s.MainStartSize; } set { s.MainStartSize = value; } }
            public MinMaxCurve startSpeed { get { return s.MainStartSpeed; } set { s.MainStartSpeed = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.EmissionEnabled; } set { s.EmissionEnabled = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.ShapeEnabled; } set { s.ShapeEnabled = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.ColorEnabled; } set { s.ColorEnabled = value; } }
            public MinMaxGradient color { get { return s.ColorGradient; } set { s.ColorGradient = value; } }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal SizeOverLifetimeModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.SizeEnabled; } set { s.SizeEnabled = value; } }
            public MinMaxCurve size { get { return s.SizeCurve; } set { s.SizeCurve = value; } }
        }

        public struct MinMaxCurve
        {
            internal float Constant;
            internal AnimationCurve Curve;
            public MinMaxCurve(float constant) { Constant = constant; Curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { Constant = multiplier; Curve = curve; }
        }

        public struct MinMaxGradient
        {
            internal Gradient Gradient;
            public MinMaxGradient(Gradient gradient) { Gradient = gradient; }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public uint randomSeed { get; set; }
        }
    }
}
