/*
 * Serializable set of enemy placements; each child of the parent transform names an enemy and
 * gives its position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EligibleEnemySet
{
    /// <summary>
    /// Not read in this class.
    /// </summary>
    public int weight;

    public Transform enemiesPositionsParent;

    public List<CustomTuple<string, Transform>> GetEnemiesNameAndPosition()
    {
        List<CustomTuple<string, Transform>> list = new List<CustomTuple<string, Transform>>();
        for (int i = 0; i < enemiesPositionsParent.childCount; i++)
        {
            Transform child = enemiesPositionsParent.GetChild(i);
            // The child's name is returned as the string, paired with the child itself for its
            // position.
            list.Add(new CustomTuple<string, Transform>(child.gameObject.name, child));
        }

        return list;
    }
}
