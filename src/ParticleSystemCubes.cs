using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds a fixed number of cubes; every cube is in exactly one of the pool or alive lists.
/// </summary>
public class ParticleSystemCubes : MonoBehaviour
{
    public Material[] particlesMaterials;

    //Pool of particles that can be re-used so we don't have to keep destroying and re-instantiating particles
    List<ParticleCube> particlesPool = new List<ParticleCube>();
    List<ParticleCube> particlesAlive = new List<ParticleCube>();

    public int MaxParticles = 10;
    public int currentAliveParticles = 0;

    public GameObject particlePrefab;

    //Set up all our particles so we can re-use instead of destroying over and over to improve performance
    void Awake()
    {
        // The pool size is fixed here; changing MaxParticles later does not add cubes.
        for (int i = 0; i < MaxParticles; ++i)
        {
            ParticleCube p = Instantiate(particlePrefab).GetComponent<ParticleCube>();
            p.transform.SetParent(transform);
            p.gameObject.SetActive(false);
            particlesPool.Add(p);
        }
    }

    /// <summary>
    /// Spawn particle in game world
    /// </summary>
    /// <param name="pos">Starting position</param>
    /// <param name="rot">Starting rotation</param>
    /// <param name="scale">Particle scale</param>
    /// <param name="force">Force to apply to particle</param>
    /// <param name="ttl">Time to live until automatically destroyed</param>
    public void Spawn(Vector3 pos, Quaternion rot, Vector3 scale, Vector3 force, float ttl)
    {
        ParticleCube p = GetParticle();
        if (p != null)
            p.Init(this, pos, rot, scale, force, ttl);
        else
            Debug.Log("Failed to get particle!");
    }


    public void Spawn(Vector3 pos, Quaternion rot, Vector3 scale, float force, Vector3 forcePosition, Vector3 angularVelocity, float ttl, int material)
    {
        ParticleCube p = GetParticle();
        if (p != null)
            p.Init(this, pos, rot, scale, force, forcePosition, angularVelocity, ttl, particlesMaterials[material]);
        else
            Debug.Log("Failed to get particle!");
    }
    public void Spawn(Vector3 pos, Quaternion rot, Vector3 scale, float force, Vector3 forcePosition, Vector3 angularVelocity, float ttl, Color color)
    {
        ParticleCube p = GetParticle();
        if (p != null)
            p.Init(this, pos, rot, scale, force, forcePosition, angularVelocity, ttl, color);
        else
            Debug.Log("Failed to get particle!");
    }
    public void OnParticleDead(ParticleCube p)
    {
        // Only reached from a cube's Update when its lifetime ends, so each cube returns to the
        // pool once per life.
        currentAliveParticles--;
        particlesAlive.Remove(p);
        particlesPool.Add(p);
    }

    //Try to retrieve free particle from pool
    ParticleCube GetParticle()
    {
        ParticleCube p = null;
        if (particlesPool.Count > 0)
        {
            p = particlesPool[0];
            particlesPool.RemoveAt(0);
        }
        else
        {   //NOTE: Will re-use an old particle if not enough in the pool! Increase max
            if (particlesAlive.Count > 0)
            {
                // Index 0 is the oldest because cubes are appended to the alive list as they
                // spawn; a stolen cube is simply reinitialised.
                p = particlesAlive[0]; //Get oldest particle
                particlesAlive.RemoveAt(0); //Remove from alive
                // Paired with the increment below so a stolen cube leaves the count unchanged.
                currentAliveParticles--;
            }
        }
        if (p != null)
        {
            currentAliveParticles++;
            particlesAlive.Add(p);
        }
        return p;
    }
}
