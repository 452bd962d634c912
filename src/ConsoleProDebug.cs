/// <summary>
/// Writes log lines to the Unity console with an appended CPAPI command tag naming a filter or
/// watch. Clear does nothing.
/// </summary>
public static class ConsoleProDebug
{
    public static void Clear()
    {
    }

    public static void LogToFilter(string inLog, string inFilterName)
    {
        UnityEngine.Debug.Log(inLog + "\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName + "\"}");
    }


    public static void Watch(string inName, string inValue)
    {
        UnityEngine.Debug.Log(inName + " : " + inValue + "\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}");
    }
}
