/*
 * Each frame, draws live particles horizontally toward the thrower. Those more than 0.5 to its
 * left gain 1 of x velocity up to 25, those more than 0.5 to its right lose 1 down to -25, and
 * those inside that band are slowed. Nothing changes while Dir.thrower is null.
 */
using UnityEngine;

public class SuperSkillParticleController : MonoBehaviour
{
    private ParticleSystem.Particle[] particles;

    ParticleSystem _particleSys;

    ParticleSystem ParticleSys
    {
        get
        {
            if (_particleSys == null)
            {
                _particleSys = GetComponent<ParticleSystem>();
            }
            return _particleSys;
        }
    }

    void OnEnable()
    {
        // Reallocated on each enable; holds up to 100 particles.
        particles = new ParticleSystem.Particle[100];
    }

    void Update()
    {        
        if (Dir.thrower == null)
        {
            return;
        }
        
        // GetParticles is allocation free because we reuse the particles buffer between updates
        ParticleSys.GetParticles(particles);

        // change only the particles that are alive
        for (int i = 0; i < ParticleSys.particleCount; i++)
        {
            ParticleSystem.Particle p = particles[i];

            float diffx = Dir.thrower.transform.position.x - p.position.x;

            if (p.position.x < Dir.thrower.transform.position.x - 0.5f)
            {
                Vector3 vel = p.velocity;
                if (vel.x < 25)
                {
                    vel.x += 1;
                    p.velocity = vel;
                }
            }
            else if (p.position.x > Dir.thrower.transform.position.x + 0.5f)
            {
                Vector3 vel = p.velocity;
                if (vel.x > -25)
                {
                    vel.x -= 1;
                    p.velocity = vel;
                }
            }
            else
            {
                // Inside the band, x velocity is divided by 1.1 (11 becomes 10) and z is zeroed.
                p.velocity = new Vector3(p.velocity.x / 1.1f, p.velocity.y, 0);
            }
                
            // Particle is a struct, so the edited copy must be written back into the buffer.
            particles[i] = p;
        }

        // apply the particle changes to the particle system
        ParticleSys.SetParticles(particles, GetComponent<ParticleSystem>().particleCount);
    }
}
