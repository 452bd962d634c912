/*
 * Binds the sound tab's three mute toggles, the dialogue toggle and three volume sliders to the
 * "MUSIC" section of OptionsManager. Select copies stored values into the controls and subscribes
 * the change handlers on its first call only. Each handler applies its change at once to the mixer
 * or SoundManager and writes the new value to OptionsManager. Save writes all seven values again
 * from the controls, but only while _changed is set; the panel then persists them.
 */
using UnityEngine;

public class OptionsSoundTabContent : OptionsTabContent {

    public HorizontalOptionSelector dropdownMusic;
    public HorizontalOptionSelector dropdownSound;
    public HorizontalOptionSelector dropdownGUI;
    public HorizontalOptionSelector dropdownDialogSound;
    public StepSlider stepSliderMusic;
    public StepSlider stepSliderSound;
    public StepSlider stepSliderGUI;

	/// <summary>
	/// Set by the slider handlers and the music toggle; Save does nothing while it is false.
	/// </summary>
	bool _changed;
    /// <summary>
    /// Guards the one-time handler subscription so repeated Select calls don't attach duplicates.
    /// </summary>
    bool _init;

    void Start()
    {
       
    }
    
    void StepSliderSound_OnStepChange(int val)
    {
        SoundManager.Instance.PlayUIMovement();
        // Same step-to-volume scale as OptionsPanel.Load: step 8 gives 1, step 4 gives 0.5.
        GlobalAudioManager.SetVolume("sfxVol", val / 8f, 0.2f);
        OptionsManager.Set("MUSIC", "SoundVolume", val);
        _changed = true;
    }

    void StepSliderMusic_OnStepChange(int val)
    {
        GlobalAudioManager.SetVolume("musicVol", val / 8f, 0.2f);
        OptionsManager.Set("MUSIC", "MusicVolume", val);
        _changed = true;
    }

    void StepSliderGUI_OnStepChange(int val)
    {
        SoundManager.Instance.PlayUIMovement();
        GlobalAudioManager.SetVolume("uiVol", val / 8f, 0.2f);
        OptionsManager.Set("MUSIC", "GUIVolume", val);
        _changed = true;
    }

    void DropdownGUI_OnIndexChange(int val)
    {
        SoundManager.Instance.PlayUIMovement();
        
        // Index 0 means muted and 1 audible; the stored flag is the inverse.
        if (val == 0)
            GlobalAudioManager.MuteMixer("uiVol");

        if (val == 1)
            GlobalAudioManager.UnMuteMixer("uiVol");

        OptionsManager.Set("MUSIC", "GUIMuted", val == 0 ? 1 : 0);
    }

    void DropdownSound_OnIndexChange(int val)
    {
        SoundManager.Instance.PlayUIMovement();

        if (val == 0)
            GlobalAudioManager.MuteMixer("sfxVol");

        if (val == 1)
            GlobalAudioManager.UnMuteMixer("sfxVol");

        OptionsManager.Set("MUSIC", "SoundMuted", val == 0 ? 1 : 0);
    }

    void DropdownMusic_OnIndexChange(int val)
    {
        SoundManager.Instance.PlayUIMovement();

        if (val == 0)
            GlobalAudioManager.MuteMixer("musicVol");

        if (val == 1)
            GlobalAudioManager.UnMuteMixer("musicVol");

        _changed = true;
        OptionsManager.Set("MUSIC", "MusicMuted", val == 0 ? 1 : 0);
    }

    void DropdownDialogSound_OnIndexChange(int val)
    {
        SoundManager.Instance.PlayUIMovement();
        // Index 1 turns dialogue on at 0.3 volume; any other index sets it to 0.
        if (val == 1)
            SoundManager.Instance.SetDialogueVolume(0.3f);
        else
            SoundManager.Instance.SetDialogueVolume(0f);

        OptionsManager.Set("MUSIC", "DialogSounds", val == 1 ? 1 : 0);
    }

    public override void Select()
    {
        // Inverts the stored mute flag into a toggle index: MusicMuted 1 gives Index 0, the muted
        // position.
        dropdownMusic.Index = 1 - OptionsManager.Get("MUSIC", "MusicMuted", 0);
        dropdownSound.Index = 1 - OptionsManager.Get("MUSIC", "SoundMuted", 0);
        dropdownGUI.Index = 1 - OptionsManager.Get("MUSIC", "GUIMuted", 0);

        // The dialogue flag is stored directly as the index, with no inversion.
        dropdownDialogSound.Index = OptionsManager.Get("MUSIC", "DialogSounds", 1);

        stepSliderGUI.Step = OptionsManager.Get("MUSIC", "GUIVolume", 4);
        stepSliderMusic.Step = OptionsManager.Get("MUSIC", "MusicVolume", 4);
        stepSliderSound.Step = OptionsManager.Get("MUSIC", "SoundVolume", 4);

        if (!_init)
        {    
            _init = true;
            
            dropdownMusic.OnIndexChange     += DropdownMusic_OnIndexChange;
            dropdownSound.OnIndexChange     += DropdownSound_OnIndexChange;
            dropdownGUI.OnIndexChange       += DropdownGUI_OnIndexChange;
            dropdownDialogSound.OnIndexChange += DropdownDialogSound_OnIndexChange;

            stepSliderGUI.OnStepChange      += StepSliderGUI_OnStepChange;
            stepSliderMusic.OnStepChange    += StepSliderMusic_OnStepChange;
            stepSliderSound.OnStepChange    += StepSliderSound_OnStepChange;
        }
    }

    public override void Load()
    {
    }

    public override void Save()
    {
        if (_changed)
        {
            string section = "MUSIC";

            // Converts toggle indices back to mute flags with the same inversion Select uses.
            OptionsManager.Set(section, "MusicMuted", 1 - dropdownMusic.Index);
            OptionsManager.Set(section, "SoundMuted", 1 - dropdownSound.Index);
            OptionsManager.Set(section, "GUIMuted", 1 - dropdownGUI.Index);

            OptionsManager.Set(section, "DialogSounds", dropdownDialogSound.Index);

            OptionsManager.Set(section, "MusicVolume", stepSliderMusic.Step);
            OptionsManager.Set(section, "SoundVolume", stepSliderSound.Step);
            OptionsManager.Set(section, "GUIVolume", stepSliderGUI.Step);
            _changed = false;
        }
    }
}
