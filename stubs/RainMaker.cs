// Stand-in for the RainMaker store asset (DigitalRuby.RainMaker), which is not to be had: it holds
// the rain settings the scripts set and makes no rain.
using UnityEngine;

namespace DigitalRuby.RainMaker
{
    public class RainScript2D : MonoBehaviour
    {
        /// <summary>0 (no rain) to 1 (full rain).</summary>
        public float RainIntensity;
        public ParticleSystem RainFallParticleSystem;
        public ParticleSystem RainExplosionParticleSystem;
    }
}
