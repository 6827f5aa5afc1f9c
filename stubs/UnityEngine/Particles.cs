// Stand-in for the Unity engine: ParticleSystem, which keeps its settings and play state and simulates nothing.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14 }
    [System.Serializable] public class Gradient { }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient { gradient = gradient }; }
        }

        internal sealed class Settings
        {
            public float duration = 5f;
            public bool loop = true, playOnAwake = true, emissionEnabled = true, shapeEnabled = true;
            public int maxParticles = 1000;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public MeshRenderer meshRenderer;
        }

        public struct MainModule
        {
            internal Settings s;
            public float duration { get { return s.duration; } set { s.duration = value; } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
            public int maxParticles { get { return s.maxParticles; } set { s.maxParticles = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
        }

        public struct EmissionModule
        {
            internal Settings s;
            public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
        }

        public struct ShapeModule
        {
            internal Settings s;
            public bool enabled { get { return s.shapeEnabled; } set { s.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return s.shapeType; } set { s.shapeType = value; } }
            public MeshRenderer meshRenderer { get { return s.meshRenderer; } set { s.meshRenderer = value; } }
        }

        readonly Settings settings = new Settings();
        bool playing, paused;
        float playStart;

        public MainModule main { get { return new MainModule { s = settings }; } }
        public EmissionModule emission { get { return new EmissionModule { s = settings }; } }
        public ShapeModule shape { get { return new ShapeModule { s = settings }; } }

        public bool isPlaying { get { return playing && !paused && (settings.loop || Time.time - playStart < settings.duration); } }
        public float time { get; set; }
        public Color startColor { get { return settings.startColor.color; } set { settings.startColor = value; } }

        System.Collections.Generic.IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { p.playing = true; p.paused = false; p.time = 0f; p.playStart = Time.time; } }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (var p in Systems(withChildren)) { p.playing = false; p.paused = false; } }
        public void Emit(int count) { }
        public void Pause() { foreach (var p in Systems(true)) p.paused = true; }
        public void Clear() { }
    }
}
