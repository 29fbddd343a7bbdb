/*
 * Runs a particle system for NGUI on real time. Each frame it advances the simulation by the real
 * seconds since the last frame, which do not depend on Time.timeScale. It restarts the simulation
 * from zero whenever the object is enabled. Start gives the renderer its own material copy with
 * render queue 4000, and that copy is destroyed with the component.
 */
using UnityEngine;

/// <summary>
/// UI Particles will manage the simulation and lifecycle of particles tuned for NGUI
/// </summary>
public class UIParticles : MonoBehaviour
{
    private int renderQueue = 4000;
    private Material mMat;
    private float lastTime;
    private ParticleSystem _particleSystem;

    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
    }

    private void Start()
    {
        Renderer rend = GetComponent<Renderer>();

        if (rend == null && _particleSystem != null)
        {
            rend = _particleSystem.GetComponent<Renderer>();
        }

        if (rend != null)
        {
            mMat = new Material(rend.sharedMaterial);
            mMat.renderQueue = renderQueue;
            rend.material = mMat;
        }

        lastTime = Time.realtimeSinceStartup;
    }

    private void OnEnable()
    {
        if (_particleSystem != null)
        {
            _particleSystem.Simulate(0f, true, true);
        }

        // Resetting the clock here keeps the time spent disabled from being simulated as one large
        // step.
        lastTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        if (_particleSystem != null)
        {
            float delta = Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
            _particleSystem.Simulate(delta, true, false);
        }
    }

    private void OnDestroy()
    {
        if (mMat != null)
        {
            Destroy(mMat);
        }
    }
}
