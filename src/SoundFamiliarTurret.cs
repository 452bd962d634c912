using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundFamiliarTurret : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
