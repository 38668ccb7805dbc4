// Stand-in for Unity's built-in components (renderers, colliders, canvas, animator, audio) and RenderSettings: holders of what the game sets and reads.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Owned;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; m_Owned = false; }
        }

        // As in Unity, reading mesh gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh();
                else if (!m_Owned)
                {
                    string n = m_Mesh.name;
                    m_Mesh = (Mesh)m_Mesh.CloneAsset();
                    m_Mesh.name = n + " Instance";
                }
                m_Owned = true;
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = true; }
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool m_Owned;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_Owned = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Owned = false; }
        }

        // As in Unity, reading material gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { return materials.Length > 0 ? m_Materials[0] : null; }
            set { sharedMaterial = value; m_Owned = true; }
        }

        public Material[] materials
        {
            get
            {
                if (!m_Owned)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    m_Owned = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; m_Owned = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    /// <summary>
    /// Unlike Unity's CircleCollider2D, this stub has no radius.
    /// </summary>
    public class CircleCollider2D : Collider2D
    {
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.FindComponent(typeof(Canvas)) is Canvas c) root = c;
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        private readonly Dictionary<int, string> m_Names = new Dictionary<int, string>();

        // The state last asked for through Play or CrossFade.
        public string playedState { get; private set; }

        /// <summary>
        /// This is a plain multiply-by-31 string hash rather than Unity's own, so the ids it gives
        /// need not equal the numbers Unity gives.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = 17;
                foreach (char c in name) h = h * 31 + c;
                return h;
            }
        }

        private int Id(string name)
        {
            int id = StringToHash(name);
            m_Names[id] = name;
            return id;
        }

        /// <summary>
        /// Only stores the value; no state machine reads or resets it, unlike Unity's.
        /// </summary>
        public void SetTrigger(string name) { m_Params[Id(name)] = true; }
        /// <summary>
        /// Only records the name; layer and normalizedTime are ignored and no state plays, unlike
        /// Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { playedState = stateName; }
    }

    public sealed class AudioSource : Behaviour
    {
        private double m_PlayingUntil = -1;
        private bool m_Paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// No sound plays in this stub; isPlaying is reckoned from unscaled time against clip
        /// length over pitch, so a 2 s clip at pitch 0.5 counts as playing for 4 s.
        /// </summary>
        public bool isPlaying
        {
            get { return !m_Paused && m_PlayingUntil >= 0 && (double.IsPositiveInfinity(m_PlayingUntil) || Time.s_Unscaled < m_PlayingUntil); }
        }

        private void OnEnable() { if (playOnAwake && clip != null) Play(); }
        private void OnDisable() { Stop(); }

        private static double Length(AudioClip c, float pitch)
        {
            return c == null ? 0 : c.length / Math.Max(0.01f, Math.Abs(pitch));
        }

        public void Play()
        {
            m_Paused = false;
            m_PlayingUntil = loop && clip != null ? double.PositiveInfinity : Time.s_Unscaled + Length(clip, pitch);
        }

        public void PlayDelayed(float delay)
        {
            Play();
            if (!double.IsPositiveInfinity(m_PlayingUntil)) m_PlayingUntil += delay;
        }

        public void Stop()
        {
            m_PlayingUntil = -1;
            m_Paused = false;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
    }
}
