/*
 * Marks the drops already stolen from the enemy it is attached to.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class StolenItemsList : MonoBehaviour
    {
        public List<ItemDrop> stolenItems;
    }
}
