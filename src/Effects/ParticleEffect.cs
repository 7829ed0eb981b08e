/*
 * Effect that caches its own ParticleSystem in OnAwake after the base setup; null when the
 * component is absent.
 */
using UnityEngine;

namespace Effects
{
    public class ParticleEffect : Effect
    {
        public ParticleSystem ParticleSystem { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            ParticleSystem = GetComponent<ParticleSystem>();
        }
    }
}
