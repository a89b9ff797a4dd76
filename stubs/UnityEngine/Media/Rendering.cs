// Stand-in for Unity's Material, Shader, Mesh (vertices, colours, triangles), renderers, Light, Rigidbody and ParticleSystem
// (no Unity code; written from the game's calls). They keep state only: nothing is drawn or simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, while Unity returns null when no shader of that name
        /// is found.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Shader shader;
        public Vector2 mainTextureScale = new Vector2(1, 1);

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            mainTextureScale = source.mainTextureScale;
            colors = new Dictionary<string, Color>(source.colors);
            name = source.name;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }

        public Color GetColor(string propertyName)
        {
            return colors.TryGetValue(propertyName, out Color value) ? value : Color.white;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];

        public int vertexCount { get { return vertices.Length; } }

        internal Mesh copy()
        {
            return new Mesh { name = name + " Instance", vertices = (Vector3[])vertices.Clone(), colors = (Color[])colors.Clone(), triangles = (int[])triangles.Clone() };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        private Mesh ownMesh;

        public Mesh mesh
        {
            get
            {
                if (ownMesh == null || ownMesh != sharedMesh)
                {
                    ownMesh = (sharedMesh ?? new Mesh()).copy();
                    sharedMesh = ownMesh;
                }
                return ownMesh;
            }
            set
            {
                sharedMesh = value;
                ownMesh = value;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        private Material ownMaterial;

        public Material material
        {
            get
            {
                if (ownMaterial == null || ownMaterial != sharedMaterial)
                {
                    ownMaterial = sharedMaterial != null ? new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" } : new Material((Shader)null);
                    sharedMaterial = ownMaterial;
                }
                return ownMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownMaterial = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.None;
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;

        /// <summary>
        /// Only Impulse and VelocityChange do anything here, both adding force straight to velocity
        /// regardless of mass, while Unity divides an impulse by the mass and applies Force and
        /// Acceleration over the physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic && (mode == ForceMode.Impulse || mode == ForceMode.VelocityChange))
            {
                velocity += force;
            }
        }

        /// <summary>
        /// The stub adds a fixed 0.02 of explosionForce with no mass or distance falloff, and a
        /// zero radius reaches only a body at the exact centre, while Unity treats a zero radius as
        /// unlimited and weakens the force with distance.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f)
        {
            Vector3 away = transform.position - explosionPosition;
            if (!isKinematic && away.magnitude <= explosionRadius)
            {
                velocity += (away + Vector3.up * upwardsModifier).normalized * explosionForce * 0.02f;
            }
        }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor { get { return system.startColorValue; } set { system.startColorValue = value; } }
        }

        [SerializeField] private MinMaxGradient startColorValue = Color.white;
        private bool playing;

        public MainModule main { get { return new MainModule(this); } }
        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
