// Stand-in for the Master Audio plug-in (DarkTonic.MasterAudio.PlaySoundResult): what a PlaySound
// call reports, with the variation that plays the sound.
namespace DarkTonic.MasterAudio
{
	public class PlaySoundResult
	{
		public bool SoundPlayed;
		public SoundGroupVariation ActingVariation;
	}
}
