namespace Moonlighter.DLC
{
    /// <summary>
    /// A DLC controller that may override the prefabs of the seasonal town objects.
    /// </summary>
    public interface IDLCControllerSeasonalSpawner
    {
        bool HasToSpawnSeasonalObjects();
        T LoadAsset<T>(string path) where T : UnityEngine.Object;
    }
}
