/*
 * Five integer stats; Serializable lets Unity save and show them.
 */
using UnityEngine;

[System.Serializable]
public class StatsModificator
{
    public int health;
    public int strength;
    public int armor;
    public int speed;
    public int intelligence;
}
