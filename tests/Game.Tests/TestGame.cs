using System;
using System.IO;
using FullSerializer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The engine as the tests drive it: a fresh world with its own data folder, the boot through
    /// the start's own managers, and frame stepping.
    /// </summary>
    public static class TestGame
    {
        /// <summary>
        /// Destroys every object, resets time and points the saves at a new temp folder.
        /// </summary>
        public static string NewWorld()
        {
            FrameStepper.Reset();
            Time.timeScale = 1f;
            string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
            return dir;
        }

        /// <summary>
        /// A new world booted by GameManager to the main menu, as the start does it.
        /// </summary>
        public static GameManager Boot()
        {
            NewWorld();
            Program.CreateManagers();
            Assert.True(Program.StepUntilMainMenu(Program.MaxBootFrames) > 0, "the boot did not reach the main menu");
            return GameManager.Instance;
        }

        public static void Step(int frames = 1)
        {
            FrameStepper.Step(frames);
        }

        /// <summary>
        /// Steps until the condition holds; fails the test if it never does.
        /// </summary>
        public static void StepUntil(Func<bool> condition, int maxFrames = 3600)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                FrameStepper.Step();
            }
            Assert.True(condition(), "condition not reached in " + maxFrames + " frames");
        }

        /// <summary>
        /// A save object as the save file writes it.
        /// </summary>
        public static string Json<T>(T value)
        {
            fsData data;
            FsJSONManager.Serialize(value, out data);
            return fsJsonPrinter.CompressedJson(data);
        }
    }
}
