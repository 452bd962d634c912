/*
 * Drives a destination particle system from an origin one, scaled by enchantment level. Initialize
 * caches the destination's module handles and sets the first child system's burst and color,
 * chosen by whether the origin object is active. Each LateUpdate then writes emission rates, start
 * rotation and shape radius through those cached handles.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnchantedParticlesHelper : MonoBehaviour {
    public ParticleSystem origin;
    public ParticleSystem destination;

    public float rateMultiplier = 0.5f;

    public short burstEmissionElemental;
    public short burstEmissionRaw;

    public Color colorElemental;
    public Color colorRaw;

    private ParticleSystem.EmissionModule _em;
    private ParticleSystem.MainModule _mm;
    private ParticleSystem.ShapeModule _sm;

    private ParticleSystem.MainModule _childMm;
    private ParticleSystem.EmissionModule _childEm;

    private int _enchantmentLevel;
    /// <summary>
    /// Multipliers for levels 1 to 3; level 0, a negative level or a level above 3 falls back to 1.
    /// </summary>
    private List<float> enchamentLevelMultiplicator = new List<float>() { 0.2f, 0.4f, 1.0f };

    public void Initialize(ParticleSystem reference, int enchantmentLevel) {
        origin = reference;
        _enchantmentLevel = enchantmentLevel;

        if (destination) {
            _em = destination.emission;
            _mm = destination.main;
            _sm = destination.shape;
            // The destination must have a first child with a ParticleSystem; its burst and start
            // color distinguish elemental from raw.
            _childEm = destination.transform.GetChild(0).GetComponent<ParticleSystem>().emission;
            _childMm = destination.transform.GetChild(0).GetComponent<ParticleSystem>().main;

            short burstEmission = origin.gameObject.activeSelf ? burstEmissionElemental : burstEmissionRaw;
            // One burst at time 0 emitting between 0 and burstEmission particles, repeated for 3
            // cycles 0.01 s apart.
            var burst = new ParticleSystem.Burst(0, 0, burstEmission, 3, 0.01f);
            _childEm.SetBurst(0, burst);

            var childStartColor = _childMm.startColor;
            childStartColor.color = origin.gameObject.activeSelf ? colorElemental : colorRaw ;
            childStartColor.mode = ParticleSystemGradientMode.Color;
            _childMm.startColor = childStartColor;
        }
    }

    public void SetEnchantedLevel(int enchamentLevel) {
        _enchantmentLevel = enchamentLevel;
    }

    private void LateUpdate() {
        if (origin && destination) {
            var originEm = origin.emission;
            if(originEm.rateOverDistanceMultiplier > 0) {
                // Distance emission uses the origin's rate only as an on/off switch and ignores
                // its value; at level 2 it becomes 0.5 × 0.4 = 0.2.
                _em.rateOverDistanceMultiplier = rateMultiplier * GetEnchamentLevelMultiplicator();
            } else {
                _em.rateOverDistanceMultiplier = 0;
            }

            var originEmTime = origin.emission;
            if (originEmTime.rateOverTimeMultiplier > 0) {
                // Time emission scales the origin's own rate, e.g. an origin rate of 10 at level 1
                // gives 2.
                _em.rateOverTimeMultiplier = origin.emission.rateOverTimeMultiplier * GetEnchamentLevelMultiplicator();
            } else {
                _em.rateOverTimeMultiplier = 0;
            }

            _mm.startRotation = origin.main.startRotation;
            _sm.radius = origin.shape.radius;
        }
    }

    private float GetEnchamentLevelMultiplicator() {
        if(enchamentLevelMultiplicator != null && enchamentLevelMultiplicator.Count > (_enchantmentLevel - 1) && _enchantmentLevel > 0) {
            return enchamentLevelMultiplicator[_enchantmentLevel - 1];
        }

        return 1.0f;
    }
}
