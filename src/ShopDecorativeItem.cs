/*
 * Shop decoration component whose Init receives a prefab name and ignores it.
 */
using UnityEngine;

public class ShopDecorativeItem : MonoBehaviour
{
    public void Init(string decorativePrefabName)
    {
        
    }
}
