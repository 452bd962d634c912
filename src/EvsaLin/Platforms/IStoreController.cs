namespace EvsaLin.Platforms
{
	/// <summary>
	/// The platform's store front.
	/// </summary>
	public interface IStoreController
	{
		void OpenStoreToDLC();
	}
}
