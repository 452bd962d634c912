/*
 * MonoBehaviour that has no fields and no methods.
 */
using JetBrains.Annotations;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NPCShop : MonoBehaviour
{
}
