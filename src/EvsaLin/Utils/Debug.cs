/*
 * Collects log text in one shared static buffer with indentation, and writes it as a single Unity
 * log entry. The Add methods create the buffer the first time they are used after Print. Print
 * logs the buffer and discards it. TimeMeasurement holds one shared timer for logging time that
 * has passed.
 */
using System.Text;
using UnityEngine;

namespace EvsaLin.Utils
{
    public static class Debug
    {
        private static StringBuilder _sb;
        private static int _tabCount = 0;
        /// <summary>
        /// Spaces per indent level: with a tab count of 2, AddLine prefixes 4 spaces.
        /// </summary>
        private const int kTabSize = 2;

        public static void Add(string message)
        {
            CheckInstance();
            _sb.Append(message);
        }

        /// <summary>
        /// Indents without ending the line; Add and the no-argument AddLine never indent.
        /// </summary>
        public static void AddWithTabs(string message)
        {
            CheckInstance();
            AppendTab();
            _sb.Append(message);
        }

        public static void AddLine(string message)
        {
            CheckInstance();
            AppendTab();
            _sb.AppendLine(message);
        }

        public static void AddLine()
        {
            CheckInstance();
            _sb.AppendLine();
        }

        public static void Add(string message, params object[] param)
        {
            CheckInstance();
            _sb.AppendFormat(message, param);
        }

        public static void AddWithTabs(string message, params object[] param)
        {
            CheckInstance();
            AppendTab();
            _sb.AppendFormat(message, param);
        }

        public static void AddLine(string message, params object[] param)
        {
            CheckInstance();
            AppendTab();
            _sb.AppendFormat(message, param);
            _sb.AppendLine();
        }

        public static void Print()
        {
            UnityEngine.Debug.Log(_sb);
            // Dropping the buffer makes the next Add start a fresh one with the indent reset.
            _sb = null;
        }

        public static int AddTab()
        {
            _tabCount++;
            return _tabCount;
        }

        /// <summary>
        /// Not clamped; below zero, AppendTab simply writes no spaces.
        /// </summary>
        public static int RemoveTab()
        {
            _tabCount--;
            return _tabCount;
        }

        public static int TabCount()
        {
            return _tabCount;
        }

        public static void ResetTab()
        {
            _tabCount = 0;
        }

        private static void CheckInstance()
        {
            if (_sb == null)
            {
                _sb = new StringBuilder();
                // Any AddTab calls made before the first append after Print are cleared here.
                ResetTab();
            }
        }

        private static void AppendTab()
        {
            for (int i = 0; i < _tabCount; i++)
            {
                for (int s = 0; s < kTabSize; s++)
                {
                    _sb.Append(" ");
                }
            }
        }
    }

    public class TimeMeasurement
    {
        static float m_Time = 0;

        public static void StartTimer()
        {
            m_Time = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Logs seconds since the last StartTimer or ResetTimer with two decimals, such as "Load -
        /// 1.25", and leaves the timer running.
        /// </summary>
        public static void CheckTimer(string name)
        {
            UnityEngine.Debug.LogFormat("{0} - {1:N2}", name, Time.realtimeSinceStartup - m_Time);
        }

        public static void ResetTimer(string name)
        {
            // Logs the time passed, then restarts the timer, so consecutive calls measure
            // back-to-back intervals.
            UnityEngine.Debug.LogFormat("{0} - {1:N2}", name, Time.realtimeSinceStartup - m_Time);
            m_Time = Time.realtimeSinceStartup;
        }
    }
}
