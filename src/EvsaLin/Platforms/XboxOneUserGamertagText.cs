/*
 * Shows a user name in a UI label on Xbox and Universal App builds only. Each time the component
 * is enabled, Check waits for the platform controller, then either keeps the label shown or clears
 * and hides it and disables the component. SetText formats a name into the label and is reached
 * through the user-name-changed handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace EvsaLin.Platforms
{
	public class XboxOneUserGamertagText : MonoBehaviour 
	{
        public Text label;
		public string empty = string.Empty;
		public string format = string.Empty;

        private IEnumerator Check()
        {
            while(!Platform.IsControllerInitialized)
            {
                yield return null;
            }

            if(!label)
            {
                // Without a label the component turns itself off; enabling it again restarts Check
                // from OnEnable.
                enabled = false;
                yield break;
            }

            if(Platform.CurrentPlatform != SupportedPlatforms.XBOX && Platform.CurrentPlatform != SupportedPlatforms.UNIVERSAL_APP)
            {
                enabled = false;
                label.text = string.Empty;
                label.enabled = false;
                yield break;
            }

            enabled = true;
            label.enabled = true;
        }

		private void Controller_OnUserNameChanged(string newUserName)
		{
			SetText (newUserName);
        }

		private void Controller_OnUserSignOut(int userId)
		{

		}

		/// <summary>
		/// A null or empty name shows the empty text; otherwise format is used only if it contains
		/// "{0}", so format "Hi {0}" with name "abc" shows "Hi abc", and a format lacking the
		/// placeholder shows "abc" alone.
		/// </summary>
		private void SetText(string text)
		{
            if (string.IsNullOrEmpty(text))
			{
                label.text = empty;
			}
			else
			{
				if(string.IsNullOrEmpty(format) == false && format.Contains("{0}") == true) 
				{
                    label.text = string.Format(format, text);
				}
				else
				{
                    label.text = text;
				}
			}
		}
        
		private void OnEnable()
		{
            StartCoroutine(Check());
		}

		private void OnDestroy()
		{
		}
	}
}
