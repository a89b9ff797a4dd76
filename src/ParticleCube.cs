/*
 * A pooled physics cube that one of three Init overloads wakes, places and launches, and that then
 * counts down a lifetime. Each frame, Update checks the deadline. Once it passes, the cube reports
 * to its owning ParticleSystemCubes through OnParticleDead and deactivates itself, so the owner
 * can hand it out again. Awake caches the components and a colour buffer sized to the mesh's
 * vertices.
 */
using UnityEngine;

public class ParticleCube : MonoBehaviour
{
    bool isAlive = false;
    ParticleSystemCubes parent;

    float destroyTime = 0f;

    Renderer renderer;
    public Rigidbody rb;

    private Mesh mesh;
    private Color[] colors;

    void Awake()
    {
        renderer = GetComponent<Renderer>();
        rb = GetComponent<Rigidbody>();
        // Reading MeshFilter.mesh gives this instance its own mesh copy, so recolouring one cube
        // leaves the others unchanged.
        mesh = GetComponent<MeshFilter>().mesh;
        colors = new Color[mesh.vertexCount];
    }

    public void Init(ParticleSystemCubes parent, Vector3 pos, Quaternion rot, Vector3 scale, Vector3 force, float ttl)
    {
        gameObject.SetActive(true);
        this.parent = parent;
        // The deadline is absolute: called at time 12 with ttl 3, the cube dies on the first
        // Update at or after 15.
        destroyTime = Time.time + ttl;
        transform.position = pos;
        transform.rotation = rot;
        transform.localScale = scale;
        // A reused cube still carries motion from its last life, so its velocities are cleared
        // before the new impulse is added.
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        rb.isKinematic = false;
        rb.AddForce(force, ForceMode.Impulse);
        isAlive = true;
    }
    public void Init(ParticleSystemCubes parent, Vector3 pos, Quaternion rot, Vector3 scale, float force, Vector3 forcePosition, Vector3 angularVelocity, float ttl, Material m)
    {
        gameObject.SetActive(true);
        renderer.material = m;
        this.parent = parent;
        destroyTime = Time.time + ttl;
        transform.position = pos;
        transform.rotation = rot;
        transform.localScale = scale;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = angularVelocity;
        rb.isKinematic = false;
        // The explosion reaches 5 units around forcePosition, with an upwards modifier of 2.
        rb.AddExplosionForce(force, forcePosition, 5f, 2f);
        isAlive = true;
    }
    public void Init(ParticleSystemCubes parent, Vector3 pos, Quaternion rot, Vector3 scale, float force, Vector3 forcePosition, Vector3 angularVelocity, float ttl, Color color)
    {
        gameObject.SetActive(true);
        setColor(color);
        this.parent = parent;
        destroyTime = Time.time + ttl;
        transform.position = pos;
        transform.rotation = rot;
        transform.localScale = scale;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = angularVelocity;
        rb.isKinematic = false;
        rb.AddExplosionForce(force, forcePosition, 5f, 2f);
        isAlive = true;
    }
    /// <summary>
    /// Every vertex gets the same colour, and the filled array is assigned back to the mesh.
    /// </summary>
    void setColor(Color color)
    {
        if (colors != null)
        {
            for (int i = 0; i < colors.Length; ++i)
            {
                colors[i] = color;
            }
            mesh.colors = colors;
        }
    }

    void Update()
    {
        if (!isAlive)
        {
            return;
        }
        if (destroyTime <= Time.time)
        {
            parent.OnParticleDead(this);
            isAlive = false;
            gameObject.SetActive(false);
        }
    }
}
