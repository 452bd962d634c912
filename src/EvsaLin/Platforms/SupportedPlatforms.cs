/*
 * Enum values naming platforms; NONE is zero, so an unset field holds NONE.
 */
namespace EvsaLin.Platforms
{
	public enum SupportedPlatforms
	{
		NONE,
		STEAM,
		DRM_FREE,
		EPIC_STORE,
		UNIVERSAL_APP,
		XBOX,
		PS4,
		SWITCH
	}
}
