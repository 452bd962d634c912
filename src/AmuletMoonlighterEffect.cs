/*
 * Base for amulet effects. It records whether the effect is on and raises OnActiveStateChanged
 * with the new state and the sender whenever a subclass enables or disables it.
 */
using System;

public class AmuletMoonlighterEffect : MoonlighterEffect {

    public event Action<bool, AmuletMoonlighterEffect> OnActiveStateChanged;

    protected bool isEffectActive;

    public bool IsEffectActive() {
        return isEffectActive;
    }

    protected virtual void OnEffectEnabled() {
        isEffectActive = true;
        if (OnActiveStateChanged != null) {
            OnActiveStateChanged(true, this);
        }
    }

    protected virtual void OnEffectDisabled() {
        isEffectActive = false;
        if (OnActiveStateChanged != null) {
            OnActiveStateChanged(false, this);
        }
    }

    public virtual void OnSetChange() { }
}
