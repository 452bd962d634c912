/*
 * Drives a tabbed options screen where bumper presses step between header tabs, slide an underline
 * under the active one and fade the left and right bumper hints. The parallel lists tabs and
 * tabContents are both indexed by the _tab cursor, so entry i of one must match entry i of the
 * other. Enable resets the screen to the first tab and shows the second tab header only on
 * standalone platforms. Disable has each tab's platform content write its values into
 * OptionsManager and then persists them with OptionsManager.Save. The static Load applies stored
 * screen, binding, audio and language options without needing a panel instance.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using EvsaLin;
using EvsaLin.SaveData;
using EvsaLin.Platforms;

public class OptionsPanel : Panel
{
    [Header("Options")]
    [Header ("References")]
    public List<RectTransform> tabs;
	/// <summary>
	/// Tab bodies matched by index with tabs; tabContents[_tab] is the one currently selected.
	/// </summary>
	public List<OptionsTab> tabContents;

    [Space]
    public RectTransform rectLine;

    [Space]
    public Image imageLB;
    public Image imageRB;
    public AnimationCurve lineAnimationCurve;

    [Space]
    public ParticleSystem particles;

    [Space]
    public float animationStepDuration = 0.5f;
    [Space]
    public Sprite selectorSprite;

    public Gradient gradient;

    /// <summary>
    /// Index of the active tab, shared by the bumper handlers, Enable and Disable.
    /// </summary>
    int _tab = 0;
    CanvasGroup _lbCanvas;
    CanvasGroup _rbCanvas;

	void Awake()
	{
        _lbCanvas = imageLB.GetOrAddComponent<CanvasGroup>();
        _rbCanvas = imageRB.GetOrAddComponent<CanvasGroup>();

        // Every tab receives the same gradient, selector sprite and step duration before Enable
        // can select one.
        tabContents.ForEach(x => x.Init(gradient, selectorSprite, animationStepDuration));
	}

    public override void Enable ()
	{
        base.Enable();

        // The screen always reopens on the first tab, whichever tab was open when it closed.
        _tab = 0;

        // Zero-duration fades set the alpha at once: no left tab exists from the first tab, so
        // only the right bumper hint shows.
        _lbCanvas.DOFade(0f, 0f);
        _rbCanvas.DOFade(1f, 0f);

        tabContents[_tab].Select();

        receiveInput = true;

        particles.Play();

        MoonlighterAnalytics.OpenOptionPanelLogEvent(); 

        // The second header is shown only on these platforms; the bumper loops skip it elsewhere
        // because it is inactive.
        bool isStandalone = Platform.CurrentPlatform == SupportedPlatforms.DRM_FREE || Platform.CurrentPlatform == SupportedPlatforms.NONE || Platform.CurrentPlatform == SupportedPlatforms.UNIVERSAL_APP;
        tabs[1].gameObject.SetActive(isStandalone);

        // Zero duration snaps the underline to the first tab; SetUpdate(true) makes the tween
        // ignore Time.timeScale.
        rectLine.DOAnchorPosX(tabs[_tab].anchoredPosition.x, 0f).SetUpdate(true);
	}

    public override void Disable ()
	{
        base.Disable();
        tabContents[_tab].Deselect();

        receiveInput = false;
        particles.Stop();

        bool isStandalone = Platform.CurrentPlatform == SupportedPlatforms.DRM_FREE || Platform.CurrentPlatform == SupportedPlatforms.NONE || Platform.CurrentPlatform == SupportedPlatforms.UNIVERSAL_APP;
        bool isConsole = Platform.CurrentPlatform == SupportedPlatforms.XBOX || Platform.CurrentPlatform == SupportedPlatforms.PS4 || Platform.CurrentPlatform == SupportedPlatforms.SWITCH;

        // Content Save calls only write into OptionsManager, so they must all run before
        // OptionsManager.Save below. On platforms that are neither standalone nor console no
        // content saves, but the file save still runs.
        for (int i = 0; i < tabContents.Count; i++) 
        {
            if (isStandalone)
            {
                if (tabContents[i].standaloneContent)
                    tabContents[i].standaloneContent.Save();
            }
            else if (isConsole)
            {
                if (tabContents[i].consoleContent)
                    tabContents[i].consoleContent.Save();
            }
        }

        OptionsManager.Save();
	}

    public override bool OnRightBumperButtonPressed ()
	{
		if (base.OnRightBumperButtonPressed ())
		{
            // At the last tab the press does nothing yet still returns true, so it counts as
            // handled.
            if (_tab + 1 < tabs.Count)
            {
                tabContents[_tab].Deselect();

                // Stops hint fades left over from a quick earlier press so they can't fight the
                // new ones.
                _lbCanvas.DOKill();
                _rbCanvas.DOKill();
            
                // With animationStepDuration 0.5 the hints fade out over 0.25 s; the fade-ins
                // below wait 0.5 s and take 0.25 s, while the underline moves for 0.5 s.
                _lbCanvas.DOFade (0f, animationStepDuration * 0.5f).SetUpdate(true);	
                _rbCanvas.DOFade (0f, animationStepDuration * 0.5f).SetUpdate(true);	

                _tab ++;

                // Skips hidden headers. Example: on a console with tabs 0 to 3 and tab 1 hidden,
                // pressing right from 0 lands on 2.
                while (!tabs[_tab].gameObject.activeInHierarchy)
                    _tab ++;

			    // The left hint always comes back, because moving right leaves at least one tab to
			    // the left.
			    _lbCanvas.DOFade (1f, animationStepDuration * 0.5f).SetDelay(animationStepDuration).SetUpdate(true);

                // The right hint returns only if a tab remains to the right.
                if (_tab < tabs.Count - 1)
                    _rbCanvas.DOFade (1f, animationStepDuration * 0.5f).SetDelay(animationStepDuration).SetUpdate(true);

			    rectLine.DOAnchorPosX (tabs[_tab].anchoredPosition.x, animationStepDuration).SetEase(lineAnimationCurve).SetUpdate(true);

                tabContents[_tab].Select(animationStepDuration);
            }

			return true;
		}

        return false;
    }

    public override bool OnLeftBumperButtonPressed ()
	{
		if (base.OnLeftBumperButtonPressed ())
		{
            // Mirrors the right bumper: at the first tab the press is consumed with no change.
            if (_tab - 1 >= 0)
            {
                tabContents[_tab].Deselect();

                _lbCanvas.DOKill();
                _rbCanvas.DOKill();

                _lbCanvas.DOFade (0f, animationStepDuration * 0.5f).SetUpdate(true);	
                _rbCanvas.DOFade (0f, animationStepDuration * 0.5f).SetUpdate(true);	

                _tab --;

                // Example: with tab 1 hidden, pressing left from 2 passes over 1 and lands on 0.
                while (!tabs[_tab].gameObject.activeInHierarchy)
                    _tab --;

                // At tab 0 the left hint stays faded out because nothing lies further left.
                if (_tab > 0)
			        _lbCanvas.DOFade (1f, animationStepDuration * 0.5f).SetDelay(animationStepDuration).SetUpdate(true);

			    _rbCanvas.DOFade (1f, animationStepDuration * 0.5f).SetDelay(animationStepDuration).SetUpdate(true);
			    rectLine.DOAnchorPosX (tabs[_tab].anchoredPosition.x, animationStepDuration).SetEase(lineAnimationCurve).SetUpdate(true);

                tabContents[_tab].Select(animationStepDuration);
            }

			return true;
		}

        return false;
    }

    public override bool OnBButtonPressed()
    {
        if (base.OnBButtonPressed())
        {
            // B closes the options pop-up when the base panel accepts the press.
            GUIManager.Instance.HidePopUp();
            return true;
        }

        return false;
    }
	
    /// <summary>
    /// Applies every stored option to the running game; each Get passes a default used when the key
    /// is absent.
    /// </summary>
    public static void Load()
    {
        // Keeps the current resolution and changes only the fullscreen flag.
        Screen.SetResolution(Screen.width, Screen.height, OptionsManager.Get("SCREEN", "Fullscreen", true));
        QualitySettings.vSyncCount = OptionsManager.Get("SCREEN", "VSync", 1);

        string bindingString = GameManager.LoadBindings("bindings");
        // A null or empty saved binding string falls back to the default bindings instead of
        // loading.
        if (string.IsNullOrEmpty(bindingString))
        {
            InputActionsManager.Instance.actions.Reset();
        }
        else
        {
            InputActionsManager.Instance.actions.Load(bindingString);
        }

        string guiBindingString = GameManager.LoadGUIBindings("guiBindings");
        if (string.IsNullOrEmpty(guiBindingString))
        {
            GUIManager.Instance.input.Reset();
        }
        else
        {
            GUIManager.Instance.input.Load(guiBindingString);
        }

        // Stored mute flags are 1 for muted and 0 for audible; the sound tab keeps the same
        // encoding.
        if (OptionsManager.Get("MUSIC", "MusicMuted", 0) == 1)
            GlobalAudioManager.MuteMixer("musicVol");
        else
            GlobalAudioManager.UnMuteMixer("musicVol");

        if (OptionsManager.Get("MUSIC", "SoundMuted", 0) == 1)
            GlobalAudioManager.MuteMixer("sfxVol");
        else
            GlobalAudioManager.UnMuteMixer("sfxVol");

        if (OptionsManager.Get("MUSIC", "GUIMuted", 0) == 1)
            GlobalAudioManager.MuteMixer("uiVol");
        else
            GlobalAudioManager.UnMuteMixer("uiVol");

        // Dialogue sounds are either on at 0.3 volume or off at 0, matching the sound tab's
        // toggle.
        if (OptionsManager.Get("MUSIC", "DialogSounds", 1) == 1)
            SoundManager.Instance.SetDialogueVolume(0.3f);
        else
            SoundManager.Instance.SetDialogueVolume(0f);

        // Volumes are stored as integer steps divided by 8; the default step 4 gives 0.5.
        GlobalAudioManager.SetVolume("sfxVol", OptionsManager.Get("MUSIC", "SoundVolume", 4) / 8f, 0.2f);	
        GlobalAudioManager.SetVolume("musicVol", OptionsManager.Get("MUSIC", "MusicVolume", 4) / 8f, 0.2f);	
        GlobalAudioManager.SetVolume("uiVol", OptionsManager.Get("MUSIC", "GUIVolume", 4) / 8f, 0.2f);	
        // With no stored language, the system language is mapped through GetSupportedLanguage.
        LocalizationManager.CurrentLanguage = OptionsManager.Get("GAME", "Language", LocalizationManager.GetSupportedLanguage(Application.systemLanguage.ToString()));
    }
    
	public override bool OnYButtonPressed()
	{  
		if(base.OnYButtonPressed ())
		{ 
            // pressed y -> hide
            GUIManager.Instance.HidePopUp();
		}

		return base.OnYButtonPressed();
	}
	
    public override bool OnStartButtonPressed()
	{
		// Start closes the pop-up the same way as B.
		if (base.OnStartButtonPressed ())
		{
            GUIManager.Instance.HidePopUp();
			return true;
		}
		
		return false;
	}
}
