/*
 * Runs a blocking citizen conversation as a coroutine over one shared, lazily loaded dialog.
 * StartConversation stops the hero and the GUI panels and splits the text into pages. It drives
 * ShowDialog for each page while keeping the dialog pinned to the speaker's trigger, and
 * ShowDialog shows one page and waits for input. Movement and panels are restored only after the
 * last page.
 */
using System.Collections;
using System.Collections.Generic;
using EvsaLin;
using EvsaLin.Languages.I2;
using UnityEngine;

public static class ConversationUtils
{
    /// <summary>
    /// Created on the first conversation and reused afterwards. ShowDialog relies on
    /// StartConversation having set it.
    /// </summary>
    private static CitizenDialog _dialog;
    public static CitizenDialog Dialog { get { return _dialog; } }

    private const string TOKEN_SEPARATOR = "(n)";
    public static IEnumerator StartConversation(string text, ActionTrigger actionTrigger, string citizenName = "",
                                            Sprite portrait = null, Material portraitMaterial = null,
                                            params KeyValuePair<string, string>[] textParams)
    {
        HeroMerchant.Instance.heroMerchantController.StopMovement();
        GUIManager.Instance.canOpenPanels = false;

        if (_dialog == null) {
            // The load enumerator is stepped by hand, yielding a frame per step, so loading
            // happens inside this coroutine.
            var dialogResource = ShopkeeperInteractive.AsyncResource<CitizenDialog>.Create("Citizen/CitizenDialog");
            var loadDialogEnumerator = dialogResource.Load();
            while (loadDialogEnumerator.MoveNext()) {
                yield return null;
            }
            var dialogGO = GameObject.Instantiate(dialogResource.Get().gameObject);
            _dialog = dialogGO.GetComponent<CitizenDialog>();
            _dialog.HideDialog();
        }

        // Each (n) starts a new page, and StringSplitOptions.None keeps empty pages. Text with no
        // separator is one page, while "Hi(n)Bye" shows two.
        string[] dialogsTokens = text.Split(new string[] { TOKEN_SEPARATOR }, System.StringSplitOptions.None);

        foreach (var item in dialogsTokens)
        {
            var dialogEnumerator = ShowDialog(item, citizenName, portrait, portraitMaterial, textParams);
            // The outer loop yields once per ShowDialog step and then repositions the dialog, so
            // its position is refreshed on every frame of the page.
            while (dialogEnumerator.MoveNext())
            {
                // Wait frame so position is done
                yield return null;

                // The position of the actionTrigger may change while the dialog is appearing, so follow it for a more real effect 
                _dialog.transform.position = actionTrigger.transform.position + actionTrigger._worldOffset;
                _dialog.CheckOrientation();
            }
        }

        _dialog.HideDialog();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        GUIManager.Instance.canOpenPanels = true;
    }

    private static IEnumerator ShowDialog(string dialogText, string citizenName = "", Sprite portrait = null, Material portraitMaterial = null, params KeyValuePair<string, string>[] textParams)
    {
        if (!string.IsNullOrEmpty(citizenName))
        {
            // Prefixes a colored speaker line before the text.
            dialogText = $"<color=#422909FF>{citizenName}:</color>\n{dialogText}";
        }
        _dialog.ShowDialog(dialogText, portrait, portraitMaterial, textParams);

        // Increase frame to make postion changes
        yield return null;

        while (_dialog.Active)
        {
            if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
            {
                // The first press finishes the typing animation, and a press once the text is
                // complete ends the page. The loop also ends if the dialog turns inactive on its
                // own.
                if (_dialog.IsAnimatingText())
                {
                    _dialog.CompleteTextAnimation();
                }
                else
                {
                    break;
                }
            }
            yield return null;
        }
    }
}
