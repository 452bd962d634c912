using DarkTonic.MasterAudio;
using UnityEngine;


/// <summary>
/// Sound hook on the Wanderer portal of the closing cutscene; keeps the portal's idle loop while it
/// plays.
/// </summary>
public class SoundsWandererEntrance : MonoBehaviour
{
    PlaySoundResult _idle;

    public void PlayWandererEntranceIdle()
    {
        StopWandererEntranceIdle();
        _idle = MasterAudio.PlaySound("wanderer_entrance_idle");
    }

    public void StopWandererEntranceIdle()
    {
        if (_idle != null && _idle.ActingVariation != null)
        {
            _idle.ActingVariation.Stop();
        }
        _idle = null;
    }
}
