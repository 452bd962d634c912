/*
 * Plays the three-part speech given before the weakened boss fight, then wakes the boss.
 * StartDialogFlow locks panels and pause, splits each localized text into lines and queues them in
 * order. ShowDialogTexts then shows the lines one by one through ShowDialogElement and finally
 * sets the boss animator's "Wake" trigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EvsaLin.Languages.I2;
using Moonlighter;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class WandererBossFightDialog : MonoBehaviour
{
    #region Inspector Variables [ Exposed ]
	
    public CitizenDialog citizenDialog;
    
    public WandererBossPhaseOneBehaviour boss;

    public Transform dialogPosition;

    #endregion

    public void StartDialogFlow()
    {
        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;
        citizenDialog.transform.position = dialogPosition.position;

        string bossBeforeFightDialog1 = Localization.Get("WANDERER_DLC/WEAKENED_WANDERER_BEFORE_FIGHT_1");
        string bossBeforeFightDialog2 = Localization.Get("WANDERER_DLC/WEAKENED_WANDERER_BEFORE_FIGHT_2");
        string bossBeforeFightDialog3 = Localization.Get("WANDERER_DLC/WEAKENED_WANDERER_BEFORE_FIGHT_3");
        
        // Each text is split at the "(n)" marker, so "A(n)B" gives "A" and "B".
        // StringSplitOptions.None keeps empty pieces, which still show as lines.
        List<string> dialogElements1 = new List<string>((bossBeforeFightDialog1).Split((new[] {"(n)"}), StringSplitOptions.None));
        List<string> dialogElements2 = new List<string>((bossBeforeFightDialog2).Split((new[] {"(n)"}), StringSplitOptions.None));
        List<string> dialogElements3 = new List<string>((bossBeforeFightDialog3).Split((new[] {"(n)"}), StringSplitOptions.None));
        
        dialogElements1.AddRange(dialogElements2);
        dialogElements1.AddRange(dialogElements3);
        
        StartCoroutine(ShowDialogTexts(dialogElements1));
    }
    
    private IEnumerator ShowDialogTexts(List<string> pendingDialogs)
    {
        yield return new WaitForSeconds(2f);
        while (pendingDialogs.Count > 0)
        {
            // Pressing Action2 skips all remaining lines, but the boss is still woken after the
            // loop.
            if (GUIManager.Instance.input.Action2.WasPressed)
            {
                break;
            }
            // Input is cleared before each line, so a press made before the line appears cannot
            // act on it.
            ClearInputState();
                
            yield return StartCoroutine(ShowDialogElement(pendingDialogs[0]));
            pendingDialogs.RemoveAt(0);
        }
        citizenDialog.HideDialog();
        
        
        print("CONVERSATION ENDED");

        // This runs both after the last line and after a skip, so the fight always begins once the
        // dialog closes.
        boss.enemyAnimator.SetTrigger("Wake");
		
        yield return 0;
    }
    
    private void ClearInputState()
    {
        GUIManager.Instance.input.Action1.ClearInputState();
        GUIManager.Instance.input.Action2.ClearInputState();
    }
		
    private IEnumerator ShowDialogElement(string dialogText)
    {
        citizenDialog.transform.position = transform.position;
        citizenDialog.ShowDialog(dialogText);
		
        yield return null;
		
        while (citizenDialog.Active)
        {
            if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
            {
                // The first press while text is still typing completes it. A second press plays
                // the continue sound and moves to the next line.
                if (citizenDialog.IsAnimatingText())
                {
                    citizenDialog.CompleteTextAnimation();
                }
                else
                {
                    PlayContinueDialogSound();
                    break;
                }
            }
            yield return null;
        }
    }
    
    public static void PlayContinueDialogSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("gui_press_button");
    }

}
