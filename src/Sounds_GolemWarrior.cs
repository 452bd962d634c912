/*
 * Plays the golem warrior miniboss's maze, sword, and corrupted sword start and finish sounds by
 * name through MasterAudio. Separate methods pause and unpause every sound placed at the assigned
 * idle transform, so an idle sound resumes where it left off rather than restarting.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class Sounds_GolemWarrior : MonoBehaviour
{
    public Transform golemIdleSoundTransform;
    public bool isCorrupted;

	public void PlayGolemWarriorMaze ()
    {
        MasterAudio.PlaySound("Miniboss_golemwarrior_maze");
    }

    public void PlayGolemWarriorSword ()
    {
        MasterAudio.PlaySound("Miniboss_golemwarrior_sword");
    }

    public void PauseGolemWarriorIdle ()
    {
        MasterAudio.PauseAllSoundsOfTransform(golemIdleSoundTransform);
    }

    public void UnpauseGolemWarriorIdle ()
    {
        MasterAudio.UnpauseAllSoundsOfTransform(golemIdleSoundTransform);
    }

    public void PlayGolemWarriorSwordStart ()
    {
        MasterAudio.PlaySound("Miniboss_golemwarrior_sword_corrupted_start");
    }

    public void PlayGolemWarriorSwordFinish ()
    {
        MasterAudio.PlaySound("Miniboss_golemwarrior_sword_corrupted_finish");
    }

}
