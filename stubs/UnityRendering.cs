// Stand-in for the Unity engine's rendering, particle, light, audio and GUI types: no renderer; each keeps what is set on it and whether it plays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Texture2D's constructor ignores mipChain and never builds mip levels, unlike Unity, which
    /// creates a mip chain when mipChain is true.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();
        public List<string> propertyNames = new List<string>();

        public Shader(string name, params string[] propertyNames)
        {
            this.name = name;
            this.propertyNames.AddRange(propertyNames);
        }

        // No renderer exists, so every name is found: a plain shader holding _Color and _EmissionColor.
        public static Shader Find(string name)
        {
            if (!Found.TryGetValue(name, out var shader) || shader == null)
                Found[name] = shader = new Shader(name, "_Color", "_EmissionColor");
            return shader;
        }
    }

    public class Material : Object
    {
        Shader _shader;
        List<string> _colorNames = new List<string>();
        List<Color> _colors = new List<Color>();
        List<string> _keywords = new List<string>();

        public Material(Shader shader)
        {
            _shader = shader;
            name = shader != null ? shader.name : "";
            if (HasProperty("_Color")) SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            name = source.name;
            _shader = source._shader;
            _colorNames.AddRange(source._colorNames);
            _colors.AddRange(source._colors);
            _keywords.AddRange(source._keywords);
        }

        public Shader shader { get => _shader; set => _shader = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string propertyName) => _shader != null && _shader.propertyNames.Contains(propertyName);

        public void SetColor(string propertyName, Color value)
        {
            int i = _colorNames.IndexOf(propertyName);
            if (i >= 0) _colors[i] = value;
            else { _colorNames.Add(propertyName); _colors.Add(value); }
        }

        public Color GetColor(string propertyName)
        {
            int i = _colorNames.IndexOf(propertyName);
            return i >= 0 ? _colors[i] : Color.clear;
        }

        public void EnableKeyword(string keyword) { if (!_keywords.Contains(keyword)) _keywords.Add(keyword); }
    }

    public class Renderer : Component
    {
        Material _shared;
        // The copy this renderer made for itself; a clone makes its own on first read.
        [NonSerialized] Material _own;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get => _shared; set => _shared = value; }

        public Material material
        {
            get
            {
                if (_shared == null) return null;
                if (_own == null || !ReferenceEquals(_own, _shared))
                    _own = _shared = new Material(_shared) { name = _shared.name + " (Instance)" };
                return _own;
            }
            set => _own = _shared = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider { }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Object
    {
        int _width, _height;
        Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _width = width;
            _height = height;
            this.format = format;
            _pixels = new Color[width * height];
        }

        public int width => _width;
        public int height => _height;
        public TextureFormat format { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _width && y < _height) _pixels[y * _width + x] = color;
        }

        public Color GetPixel(int x, int y) =>
            _pixels[Mathf.Clamp(y, 0, _height - 1) * _width + Mathf.Clamp(x, 0, _width - 1)];

        /// <summary>
        /// Apply does nothing here, unlike Unity, which uploads the pixels to the GPU. GetPixel
        /// reads the same array that SetPixel writes, so a pixel reads back at once with or without
        /// Apply.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // Kept as given (normalised); Unity itself reports the pivot in pixels.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        // 0: neither played nor stopped yet, so playOnAwake decides; 1 playing; 2 stopped.
        [NonSerialized] int _state;

        public AudioClip clip { get; set; }
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        bool Live => enabled && gameObject != null && gameObject.activeInHierarchy;
        public bool isPlaying => Live && clip != null && (_state == 1 || (_state == 0 && playOnAwake));

        public void Play() { if (Live) _state = 1; }
        public void Stop() => _state = 2;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box, Circle }
    public enum ParticleSystemRenderMode { Billboard, Stretch, Mesh }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        // 0: neither played nor stopped yet, so playOnAwake decides; 1 playing; 2 stopped.
        [NonSerialized] int _state;
        [NonSerialized] int _particleCount;

        float _duration = 5f;
        bool _loop = true;
        MinMaxCurve _startLifetime = 5f, _startSpeed = 5f, _startSize = 1f;
        int _maxParticles = 1000;
        MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        MinMaxCurve _gravityModifier = 0f;
        ParticleSystemSimulationSpace _simulationSpace;
        bool _playOnAwake = true;
        MinMaxCurve _rateOverTime = 10f;
        Burst[] _bursts = new Burst[0];
        ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;
        float _radius = 1f, _arc = 360f;
        bool _colorOverLifetimeEnabled;
        MinMaxGradient _colorOverLifetime = new MinMaxGradient(Color.white);
        bool _sizeOverLifetimeEnabled;
        MinMaxCurve _sizeOverLifetime = 1f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        bool Live => gameObject != null && gameObject.activeInHierarchy;
        public bool isPlaying => Live && (_state == 1 || (_state == 0 && _playOnAwake));
        public int particleCount => _particleCount;

        ParticleSystem[] Family(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        // Each Play restarts the system: its bursts fire at once, up to maxParticles.
        public void Play(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren))
            {
                if (!ps.Live) continue;
                ps._state = 1;
                // The particle count is set only here, from the burst counts capped at
                // maxParticles. rateOverTime, lifetimes and time passing never add or remove
                // particles. In Unity the count rises and falls as the system simulates, and after
                // StopEmitting it falls as particles die, where here it stays.
                ps._particleCount = Math.Min(ps._maxParticles, ps._bursts.Sum(b => (int)b.count));
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Family(withChildren))
            {
                ps._state = 2;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps._particleCount = 0;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren)) ps._particleCount = 0;
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            // Like Unity, the duration can't change while the system plays; the old value stays.
            public float duration { get => ps._duration; set { if (!ps.isPlaying) ps._duration = value; } }
            public bool loop { get => ps._loop; set => ps._loop = value; }
            public MinMaxCurve startLifetime { get => ps._startLifetime; set => ps._startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps._startSpeed; set => ps._startSpeed = value; }
            public MinMaxCurve startSize { get => ps._startSize; set => ps._startSize = value; }
            public int maxParticles { get => ps._maxParticles; set => ps._maxParticles = value; }
            public MinMaxGradient startColor { get => ps._startColor; set => ps._startColor = value; }
            public MinMaxCurve gravityModifier { get => ps._gravityModifier; set => ps._gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps._simulationSpace; set => ps._simulationSpace = value; }
            public bool playOnAwake { get => ps._playOnAwake; set => ps._playOnAwake = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps._rateOverTime; set => ps._rateOverTime = value; }
            public void SetBursts(Burst[] bursts) => ps._bursts = (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps._shapeType; set => ps._shapeType = value; }
            public float radius { get => ps._radius; set => ps._radius = value; }
            public float arc { get => ps._arc; set => ps._arc = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps._colorOverLifetimeEnabled; set => ps._colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => ps._colorOverLifetime; set => ps._colorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps._sizeOverLifetimeEnabled; set => ps._sizeOverLifetimeEnabled = value; }
            public MinMaxCurve size { get => ps._sizeOverLifetime; set => ps._sizeOverLifetime = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant) : this() { this.constant = constant; }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color) : this() { this.color = color; }

            public MinMaxGradient(Color min, Color max) : this()
            {
                colorMin = min;
                colorMax = max;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time;
            public short count;
            public Burst(float time, short count) { this.time = time; this.count = count; }
        }
    }

    public enum LineTextureMode { Stretch, Tile }
    public enum LineAlignment { View, TransformZ }

    public class TrailRenderer : Renderer
    {
        // startWidth and endWidth are the values of the first and last keys of this curve.
        AnimationCurve _widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        Gradient _colorGradient = new Gradient();

        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }

        public AnimationCurve widthCurve { get => new AnimationCurve(_widthCurve.keys); set => _widthCurve = new AnimationCurve(value.keys); }
        public Gradient colorGradient { get => _colorGradient.Copy(); set => _colorGradient = value.Copy(); }

        public float startWidth
        {
            get => _widthCurve.length > 0 ? _widthCurve.keys[0].value : 0f;
            set => SetWidthKey(0, 0f, value);
        }

        public float endWidth
        {
            get => _widthCurve.length > 0 ? _widthCurve.keys[_widthCurve.length - 1].value : 0f;
            set => SetWidthKey(_widthCurve.length - 1, 1f, value);
        }

        void SetWidthKey(int index, float timeIfNew, float value)
        {
            var keys = _widthCurve.keys;
            if (keys.Length == 0 || (keys.Length == 1 && keys[0].time != timeIfNew)) { _widthCurve.AddKey(timeIfNew, value); return; }
            keys[index].value = value;
            _widthCurve.keys = keys;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])_keys.Clone();
            set => _keys = value.OrderBy(k => k.time).ToArray();
        }

        public int length => _keys.Length;
        public void AddKey(float time, float value) => keys = _keys.Append(new Keyframe(time, value)).ToArray();

        /// <summary>
        /// Only the two end keys are kept and Keyframe holds no tangents, so this curve has no
        /// easing shape. Unity's EaseInOut sets flat tangents on both keys.
        /// </summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])_colorKeys.Clone(); set => _colorKeys = value.OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])_alphaKeys.Clone(); set => _alphaKeys = value.OrderBy(k => k.time).ToArray(); }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        internal Gradient Copy() => new Gradient { _colorKeys = _colorKeys, _alphaKeys = _alphaKeys };
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    [Serializable]
    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        // Every DrawTexture of the current frame, with the GUI.color it was drawn in.
        public static readonly List<(Rect rect, Color color, Texture2D texture)> Draws = new List<(Rect, Color, Texture2D)>();

        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;

        public static void DrawTexture(Rect position, Texture2D image) => Draws.Add((position, color, image));
    }
}
