/*
 * Plans the day's quest-giver visitors and spawns them on request. CalculateSpawns chooses the
 * eligible givers, rolls how many new quest proposals appear and when, and queues the givers whose
 * quests complete today. TrySpawn first sends back those returning givers, one per call. After
 * that it spawns a new giver when a scheduled time has passed and the quest cap allows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin;

namespace Moonlighter.Shop
{
    public class QuestVisitorSpawner : TimedVisitorSpawner
    {
        [Space]
        public Agent questVisitorPrefab;

        public List<QuestVisitorGenerationParams> questVisitorGeneration = new List<QuestVisitorGenerationParams>();

        private QuestGenerationWeightList _validQuestVisitors = new QuestGenerationWeightList();
        /// <summary>
        /// Kept parallel to _questVisitorsQuests, so entry i is the visitor template for quest i;
        /// both lists are added to and removed from together.
        /// </summary>
        private List<QuestVisitorGenerationParams> _returnedQuestVisitorsToSpawn;
        private List<ActiveQuest> _questVisitorsQuests;
        private int _maxQuests;
        private int _maxDungeonVisited;

        public override void CalculateSpawns(int shopLevel)
        {
            _returnedQuestVisitorsToSpawn = new List<QuestVisitorGenerationParams>();
            _questVisitorsQuests = new List<ActiveQuest>();

            int culturesDefeated = GameManager.Instance.currentGameSlot.culturesDefeated;

            // Walks the bits from 5 down to 0 and overwrites the value on each set bit, so the
            // result is the lowest set bit. For example, 6 (binary 110) gives 1. When no bit is
            // set, the previous value stays.
            for (int i = 5; i >= 0; i--)
            {
                if ((culturesDefeated & 1 << i) != 0)
                {
                    _maxDungeonVisited = i;
                }
            }

            _validQuestVisitors.Clear();
            for (int i = 0; i < questVisitorGeneration.Count; i++)
            {
                QuestVisitorGenerationParams v = questVisitorGeneration[i];
                // Only givers whose culture matches that index are eligible for new quests.
                if ((int)v.culture == _maxDungeonVisited)
                    _validQuestVisitors.AddItem(v, v.weight);
            }

            _maxQuests = Constants.GetInt("maxActiveQuests");

            int[] maxDeaths = Constants.GetIntArray("maxNumberOfDeathsPerShopLvl");

            if (shopLevel >= maxDeaths.Length)
            {
                shopLevel = maxDeaths.Length - 1;
            }

            // Integer division: 7 deaths with a per-level limit of 3 gives 2, and fewer deaths
            // than the limit give 0.
            int lifePenalty = HeroStatistics.Instance.totalWillDeaths / maxDeaths[shopLevel];

            float minProb = Constants.GetFloat("minQuestProbability"); // min prob
            float maxProb = Constants.GetFloat("maxQuestProbability");
            // prob is the chance that each proposal slot is skipped, so a higher death penalty
            // means fewer new quests.
            float prob = Mathf.Clamp(lifePenalty, minProb, maxProb);

            float minTime = Constants.GetFloat("minQuestTime");
            float maxTime = Constants.GetFloat("maxQuestTime");
            // Minutes become seconds here. With a base of 5 (300 seconds) and fractions from 0.2
            // to 0.8, the spawn times fall between 60 and 240.
            float timeBase = Constants.GetFloatArray("timePerShopLvl")[shopLevel] * 60f;

            int max = Constants.GetIntArray("maxQuestProposalsPerShopLvl")[shopLevel];
            int totalMax = 0;
            for (int i = 0; i < max; i++)
            {
                // Random.value lies between 0 and 1, so with prob 0.3 each slot spawns about 70%
                // of the time.
                bool doSpawn = UnityEngine.Random.value > prob;
                if (doSpawn)
                {
                    totalMax++;
                }
            }

            ResetSpawns(totalMax);
            for (int i = 0; i < totalMax; i++)
            {
                float time = UnityEngine.Random.Range(minTime, maxTime) * timeBase;

                ScheduleSpawn(time);
            }

            // We enforce at least one quest per day !
            if (totalMax == 0 && HeroMerchant.Instance.activeQuests.Count == 0)
            {
                float time = UnityEngine.Random.Range(minTime, maxTime) * timeBase;

                ResetSpawns(1);
                ScheduleSpawn(time);
            }

            _returnedQuestVisitorsToSpawn.Clear();
            _questVisitorsQuests.Clear();
            for (int i = 0; i < HeroMerchant.Instance.activeQuests.Count; i++)
            {
                var activeQuest = HeroMerchant.Instance.activeQuests[i];
                if (activeQuest.completeDay == MoonlighterCalendar.TotalDays)
                {
                    string giverName = activeQuest.giverVisitorPrefabName;
                    // Givers are matched by animator controller name. A quest with no matching
                    // entry is logged and not queued.
                    QuestVisitorGenerationParams questVisitorGenerationParams = questVisitorGeneration.Find(x => x.runtimeAnimatorController.name == giverName);
                    if (questVisitorGenerationParams != null)
                    {
                        _returnedQuestVisitorsToSpawn.Add(questVisitorGenerationParams);
                        _questVisitorsQuests.Add(activeQuest);
                    }
                    else
                    {
                        Debug.LogError("Visitor not found " + activeQuest.giverVisitorPrefabName);
                    }
                }
                else
                {

                    Debug.Log("This is not the day " + activeQuest.giverVisitorPrefabName);
                }
            }
        }

        public override bool TrySpawn(float time)
        {
            EvsaLin.Utils.Debug.AddLine("QuestVisitorSpawner.TrySpawn({0})".FormatAs(time.ToString()));

            EvsaLin.Utils.Debug.AddLine("validQuestVisitors.Count is {0}".FormatAs(_validQuestVisitors.Count.ToString()));
            // Returns false when no giver is eligible, even if returning givers are still queued.
            if (_validQuestVisitors.Count == 0) return false;

            EvsaLin.Utils.Debug.AddLine("returnedQuestVisitorsToSpawn.Count is {0}".FormatAs(_returnedQuestVisitorsToSpawn.Count.ToString()));
            // Returning givers bypass the schedule and the quest cap. Each call spawns the front
            // one, gives it its quest and removes it from both lists.
            if (_returnedQuestVisitorsToSpawn.Count > 0)
            {
                var visitor = _visitorGenerator.SpawnVisitor(questVisitorPrefab.gameObject, false);
                visitor.GetComponent<Animator>().runtimeAnimatorController = _returnedQuestVisitorsToSpawn[0].runtimeAnimatorController;
                visitor.GetComponent<QuestVisitor>().isMale = _returnedQuestVisitorsToSpawn[0].isMale;
                visitor.GetComponent<QuestVisitorMind>().visitorType = _returnedQuestVisitorsToSpawn[0].questVisitorType;
                visitor.SendAgentMessage(new HasReturnedForQuestMessage(_questVisitorsQuests[0]));
                _returnedQuestVisitorsToSpawn.RemoveAt(0);
                _questVisitorsQuests.RemoveAt(0);
                return true;
            }
            else
            {
                EvsaLin.Utils.Debug.AddLine("HeroMerchant.Instance.activeQuests.Count is {0}".FormatAs(HeroMerchant.Instance.activeQuests.Count.ToString()));
                int alreadyGeneratedQuestVisitors = _visitorGenerator.generatedVisitors.FindAll(x => x is QuestVisitor).Count;
                EvsaLin.Utils.Debug.AddLine("alreadyGeneratedQuestVisitors is {0}".FormatAs(alreadyGeneratedQuestVisitors.ToString()));
                EvsaLin.Utils.Debug.AddLine("HasToSpawn({0}) is {1}".FormatAs(time.ToString(), HasToSpawn(time).ToString()));
                // Active quests plus quest visitors already spawned must stay below
                // maxActiveQuests, and the next scheduled time must have passed.
                if (HeroMerchant.Instance.activeQuests.Count + alreadyGeneratedQuestVisitors < _maxQuests && HasToSpawn(time))
                {
                    QuestVisitorGenerationParams questVisitorGenerationParams = _validQuestVisitors.GetRandom((x) =>
                        // True if the visitor is not already in queue
                        {
                            // The negated lookup is true when no generated visitor uses this
                            // entry's animator controller, so a giver already in the shop is not
                            // picked again.
                            return !_visitorGenerator.generatedVisitors.Find((y) =>
                            { return x.item.runtimeAnimatorController.name.Equals(y.GetComponent<Animator>().runtimeAnimatorController.name); });
                        });
                    EvsaLin.Utils.Debug.AddLine("questVisitorGenerationParams is {0}".FormatAs(questVisitorGenerationParams == null ? "NULL" : questVisitorGenerationParams.runtimeAnimatorController.name));
                    // When no candidate is left, nothing spawns and the schedule index stays put,
                    // so the same slot is retried on the next call; the method still returns true.
                    if (questVisitorGenerationParams != null)
                    {
                        Agent addedVisitor = _visitorGenerator.SpawnVisitor(questVisitorPrefab.gameObject, false);
                        addedVisitor.GetComponent<Animator>().runtimeAnimatorController = questVisitorGenerationParams.runtimeAnimatorController;
                        addedVisitor.GetComponent<QuestVisitor>().isMale = questVisitorGenerationParams.isMale;
                        addedVisitor.GetComponent<QuestVisitorMind>().visitorType = questVisitorGenerationParams.questVisitorType;

                        MoveToNextSpawn();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }

}
