namespace Moonlighter.Shop
{
	/// <summary>
	/// A source of shop visitors. CalculateSpawns plans a day for the shop level, TrySpawn is asked
	/// with the day's elapsed time and tells whether it spawned, ShopClosed ends the day.
	/// </summary>
	public interface IVisitorSpawner
	{
		void SetVisitorGenerator(VisitorGenerator visitorGenerator);

		void CalculateSpawns(int shopLevel);

		bool TrySpawn(float time);

		void ShopClosed();
	}
}
