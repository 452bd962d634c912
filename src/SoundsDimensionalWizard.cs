/*
 * Four public methods each play one dimensional wizard sound through MasterAudio: appear,
 * disappear, ball cast and portal cast. None keeps a result, and the class offers no way to stop
 * them.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class SoundsDimensionalWizard : MonoBehaviour
{
    public void PlayDimensionalWizardAppear ()
    {
        MasterAudio.PlaySound("DimensionalWizard_appear");
    }

    public void PlayDimensionalWizardDisappear ()
    {
        MasterAudio.PlaySound("DimensionalWizard_disappear");
    }

    public void PlayDimensionalWizardBallCast ()
    {
        MasterAudio.PlaySound("DimensionalWizard_ballcast");
    }

    public void PlayDimensionalWizardPortalCast ()
    {
        MasterAudio.PlaySound("DimensionalWizard_portalcast");
    }
}
