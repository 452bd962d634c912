/*
 * Keeps a particle effect on a target transform every LateUpdate. When both origin and destination
 * particle systems are set, it also copies the origin's emission rates, start rotation and shape
 * radius onto the destination.
 */
using UnityEngine;

public class ElementalEnchantedParticlesHelper : MonoBehaviour {
    public ParticleSystem origin;
    public ParticleSystem destination;
    public Transform originTransform;

    public void Initialize(ParticleSystem reference) {
        origin = reference;
        if (origin) {
            originTransform = origin.transform;
        }
    }

    /// <summary>
    /// Only the following is set up here; origin keeps whatever was assigned in the Inspector, so
    /// copying still needs both systems set.
    /// </summary>
    public void Initialize(Transform reference) {
        originTransform = reference;
    }

    private void LateUpdate() {
        if(origin && destination) {
            CopyEmissionParams();
            CopyMainParams();
            CopyShapeParams();
        }

        if (originTransform) {
            transform.position = originTransform.position;
        }
    }

    private void CopyShapeParams() {
        var sm = destination.shape;
        sm.radius = origin.shape.radius;
    }

    private void CopyMainParams() {
        var mm = destination.main;
        mm.startRotation = origin.main.startRotation;
    }

    private void CopyEmissionParams() {
        var em = destination.emission;
        var origin_em = origin.emission;
        em.rateOverDistanceMultiplier = origin_em.rateOverDistanceMultiplier;
        em.rateOverTimeMultiplier = origin.emission.rateOverTimeMultiplier;
    }
}
