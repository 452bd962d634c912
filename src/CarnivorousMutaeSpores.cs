/*
 * On each trigger event, collects the particles entering this system's trigger and, if there are
 * any, writes an empty list back; this also runs in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CarnivorousMutaeSpores : MonoBehaviour
{

    ParticleSystem ps;
    List<ParticleSystem.Particle> enter = new List<ParticleSystem.Particle>();

    void OnEnable()
    {
        this.ps = GetComponent<ParticleSystem>();
    }

    void OnParticleTrigger()
    {
        int numEnter = ps.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);
        if (enter.Count > 0)
        {
            enter.Clear();
            ps.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);
        }
    }

}
