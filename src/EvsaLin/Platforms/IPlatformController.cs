namespace EvsaLin.Platforms
{
	/// <summary>
	/// The platform's client; Initialized tells whether its services can be used yet.
	/// </summary>
	public interface IPlatformController
	{
		bool Initialized { get; }
	}
}
