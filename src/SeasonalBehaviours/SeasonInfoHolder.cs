/*
 * Serializable inspector records for seasonal setup: a season with its dd/mm day range, a parent
 * whose child slots receive a seasonal prefab looked up by base name, and a bird behaviour with
 * its candidate bird names.
 */
using System;
using UnityEngine;

namespace SeasonalBehaviours
{
    [Serializable]
    public class SeasonInfoHolder
    {
        public Seasons season;
        public string startTime;
        public string endTime;

        public SeasonInfoHolder(Seasons season, string startTime, string endTime)
        {
            this.season = season;
            this.startTime = startTime;
            this.endTime = endTime;
        }
    }

    [Serializable]
    public class GameobjectPrefabsPair
    {
        public string basePrefabName;
        public GameObject parentOfObjectsToChange;
        public bool showGizmos;
    }

    [Serializable]
    public class BirdBehaviourPair
    {
        public BirdBehaviour birdBehaviour;
        public string[] possibleBirds;
    }

}
