/*
 * Flips the Animator's isShown bool each time toggleVisible is called, showing or hiding the
 * panel.
 */
using UnityEngine;

public class SettingsPanel : MonoBehaviour
{
    public Animator myAnimator;

    public void toggleVisible()
    {
        if (myAnimator.GetBool("isShown"))
        {
            myAnimator.SetBool("isShown", false);
        }
        else
        {
            myAnimator.SetBool("isShown", true);
        }
    }
}
