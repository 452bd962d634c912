// The start: plays the engine's part. It sets up the stand-in engine, creates the objects that the
// game's first ("Managers") scene holds for the boot, and steps frames until GameManager has
// booted the game to the main menu.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public const int MaxBootFrames = 60 * 60;

    public static int Main(string[] args)
    {
        CreateManagers();
        int frames = StepUntilMainMenu(MaxBootFrames);
        if (frames < 0)
        {
            Console.WriteLine("Start - the boot did not reach the main menu");
            return 1;
        }
        Console.WriteLine("Start - main menu reached after {0} frames", frames);
        return 0;
    }

    /// <summary>
    /// The boot objects of the "Managers" scene, as components on one GameObject.
    /// </summary>
    public static GameObject CreateManagers()
    {
        var managers = new GameObject("Managers");
        managers.AddComponent<ItemEffectManager>();
        managers.AddComponent<InputActionsManager>();
        managers.AddComponent<GUIManager>();
        managers.AddComponent<SoundManager>();
        managers.AddComponent<Moonlighter.DLC.WandererDungeon.WandererDLCController>();
        managers.AddComponent<GameManager>();
        return managers;
    }

    /// <summary>
    /// Steps frames until the main menu is loaded; the frames it took, or -1.
    /// </summary>
    public static int StepUntilMainMenu(int maxFrames)
    {
        for (int frame = 1; frame <= maxFrames; frame++)
        {
            FrameStepper.Step();
            if (SceneManager.GetSceneByName(GameManager.MAIN_MENU_SCENE).isLoaded)
            {
                return frame;
            }
        }
        return -1;
    }
}
