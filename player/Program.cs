// The start: plays the engine's part. It sets up the stand-in engine, creates the objects that the
// game's first ("Managers") scene holds for the boot, and steps frames until GameManager has
// booted the game to the main menu.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    private const int MaxFrames = 60 * 60;

    public static int Main(string[] args)
    {
        var managers = new GameObject("Managers");
        managers.AddComponent<GameManager>();
        managers.AddComponent<ItemEffectManager>();
        managers.AddComponent<InputActionsManager>();

        for (int frame = 0; frame < MaxFrames; frame++)
        {
            FrameStepper.Step();
            if (SceneManager.GetSceneByName(GameManager.MAIN_MENU_SCENE).isLoaded)
            {
                Console.WriteLine("Start - main menu reached after {0} frames", frame + 1);
                return 0;
            }
        }
        Console.WriteLine("Start - the boot did not reach the main menu");
        return 1;
    }
}
