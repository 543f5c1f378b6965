/*
 * Couples an area effector and a particle system that act together: Init limits the effector to
 * the items layer mask and starts switched off, and StartExhaust and StopExhaust toggle both at
 * once.
 */
using UnityEngine;
using static Platforms.Runtime;

namespace Gameplay.Claws
{
    public class AntiGravityExhaust : MonoBehaviour
    {
        public AreaEffector2D Effector;
        public ParticleSystem Particles;

        public void Init()
        {
            Effector.colliderMask = Configuration.ItemsLayerMask;
            StopExhaust();
        }
        
        public void StartExhaust()
        {
            Effector.enabled = true;
            Particles.Play();
        }

        public void StopExhaust()
        {
            Effector.enabled = false;
            Particles.Stop();
        }
    }
}
