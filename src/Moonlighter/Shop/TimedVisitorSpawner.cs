/*
 * Holds a sorted schedule of spawn times for subclasses. ResetSpawns sizes it, ScheduleSpawn fills
 * it, HasToSpawn reports when the next time is due, and MoveToNextSpawn steps past it.
 */
using System;
using UnityEngine;

namespace Moonlighter.Shop
{
    public abstract class TimedVisitorSpawner : VisitorSpawner
    {
        private float[] _scheduledSpawns;
        private int _scheduleIndex;
        private int _checkIndex;

        protected void ResetSpawns(int max)
        {
            _scheduledSpawns = new float[max];
            _scheduleIndex = 0;
            _checkIndex = 0;
        }

        protected void ScheduleSpawn(float time)
        {
            // Times added beyond the reserved size are dropped.
            if (_scheduleIndex >= _scheduledSpawns.Length) return;
            _scheduledSpawns[_scheduleIndex] = time;
            _scheduleIndex++;

            // Sorts once every slot is filled, so the times 200, 50 and 120 become 50, 120 and
            // 200.
            if (_scheduleIndex == _scheduledSpawns.Length)
            {
                Array.Sort(_scheduledSpawns);
            }
        }

        protected bool HasToSpawn(float time)
        {
            return _scheduledSpawns != null && (_checkIndex < _scheduledSpawns.Length && time >= _scheduledSpawns[_checkIndex]);
        }

        protected void MoveToNextSpawn()
        {
            _checkIndex++;
        }
    }
}
