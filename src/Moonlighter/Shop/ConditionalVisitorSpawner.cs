/*
 * Spawner type whose CheckCondition the VisitorGenerator tests before each spawn attempt.
 */
using UnityEngine;

namespace Moonlighter.Shop
{
    public abstract class ConditionalVisitorSpawner : VisitorSpawner
    {
        public abstract bool CheckCondition();
    }
}
