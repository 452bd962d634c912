/*
 * Keeps registered UI button prompts showing the sprite, outline and text that match the active
 * input layout. Awake builds a lookup from the sprite table, makes itself the static instance,
 * starts on the keyboard layout, and subscribes to input-type, active-device and binding-change
 * events. The input handlers work out a layout and raise the static OnPlatformChange event only
 * when it differs. This instance's own handler stores the new layout and redraws every registered
 * config. Each config resolves a named player action, and GetButtonRepresentation walks that
 * action's bindings to choose the images and fallback text. Registration redraws at once, so Awake
 * must run before any config registers.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin.Platforms;
using InControl;
using UnityEngine;
using UnityEngine.UI;

public class ButtonPlatformIconManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; prompt components reach the manager through this field.
	/// </summary>
	public static ButtonPlatformIconManager Instance;
	/// <summary>
	/// Raised by the two input handlers only when their derived layout differs from
	/// currentPlatform; Awake subscribes this instance's own handler to it.
	/// </summary>
	public static event Action<SupportedControllerLayout> OnPlatformChange;
	
	/// <summary>
	/// Also the layout used when GetButtonRepresentation receives the COUNT default.
	/// </summary>
	public SupportedControllerLayout currentPlatform;
	List<ButtonSwitchConfig> _buttonConfigs;
	List<ButtonSpriteConfig> _buttonSpriteConfigs;
	/// <summary>
	/// Filled once in Awake; when the table lists a button twice, the first entry wins.
	/// </summary>
	Dictionary<InputControlType, ControllerButtonsEntry> _buttonToSprites;
    Dictionary<InputControlType, ControllerButtonsEntry> _buttonToOutlineSprites;	
	public ControllerButtons buttonSprites;
	public Sprite buttonOutlineSprite;
	public Sprite keyboardSprite;
	public Sprite triggerSprite;

	void Awake()
	{
		_buttonConfigs = new List<ButtonSwitchConfig>();
		_buttonSpriteConfigs = new List<ButtonSpriteConfig>();
		_buttonToSprites = new Dictionary<InputControlType, ControllerButtonsEntry>();

		// ContainsKey guards against duplicate buttons, which would otherwise make Dictionary.Add
		// throw.
		for (int i = 0; i < buttonSprites.buttons.Length; i++)
		{
			ControllerButtonsEntry entry = buttonSprites.buttons[i];

			if (!_buttonToSprites.ContainsKey(entry.button))
			{
				_buttonToSprites.Add(entry.button, entry);
			}
		}

		Instance = this;
		currentPlatform = SupportedControllerLayout.KEYBOARD;
		// InputActionsManager.Instance must already exist when this Awake runs.
		InputActionsManager.Instance.actions.OnLastInputTypeChanged += HeroMerchantActions_OnLastInputTypeChanged;
		InputManager.OnActiveDeviceChanged += InputManager_OnActiveDeviceChanged;
		OnPlatformChange += ButtonPlatformIconManager_OnPlatformChange;
		OptionsControlSelectable.OnBindingChange += OptionsControlSelectable_OnBindingChange;
	}

	/// <summary>
	/// A rebinding keeps the same layout but changes which control an action uses, so the prompts
	/// are redrawn with the current layout.
	/// </summary>
	void OptionsControlSelectable_OnBindingChange()
	{
		this.ButtonPlatformIconManager_OnPlatformChange(currentPlatform);
	}

	void OnDestroy()
	{
	}

	/// <summary>
	/// The list is not checked for duplicates, so registering the same config twice makes it update
	/// twice per refresh; Remove drops only one occurrence.
	/// </summary>
	public void RegisterButton(ButtonSwitchConfig reg)
	{
		_buttonConfigs.Add(reg);
		RefreshForCurrentPlatform();
	}

	public void RegisterButtonSprite(ButtonSpriteConfig reg)
	{
		_buttonSpriteConfigs.Add(reg);
		RefreshForCurrentPlatform();
	}

	public void UnregisterButton(ButtonSwitchConfig reg)
	{
		_buttonConfigs.Remove(reg);
	}

	public void UnregisterButtonSprite(ButtonSpriteConfig reg)
	{
		_buttonSpriteConfigs.Remove(reg);
	}

	/// <summary>
	/// Handles OnPlatformChange; the new layout must be stored before the refresh, because
	/// RefreshForCurrentPlatform reads currentPlatform.
	/// </summary>
	public void ButtonPlatformIconManager_OnPlatformChange(SupportedControllerLayout platform)
	{
		currentPlatform = platform;
		RefreshForCurrentPlatform();
	}

	/// <summary>
	/// GENERIC, COUNT and any other value leave every prompt as it was.
	/// </summary>
	public void RefreshForCurrentPlatform()
	{
		switch (currentPlatform)
		{
			case SupportedControllerLayout.KEYBOARD:
				ChangeAllButtonIconsToKeyboardIcon();
				break;
			case SupportedControllerLayout.XBOX_ONE:
				ChangeAllButtonIconsToXboxGamepadIcon();
				break;
			case SupportedControllerLayout.PLAYSTATION_4:
				ChangeAllButtonIconsToPlayStationIcon();
				break;
			case SupportedControllerLayout.SWITCH:
				ChangeAllButtonIconsToSwitchIcon();
				break;
			case SupportedControllerLayout.GENERIC:
				break;
			case SupportedControllerLayout.COUNT:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Each of the four ChangeAll methods updates both registered lists for its layout.
	/// </summary>
	public void ChangeAllButtonIconsToXboxGamepadIcon()
	{
		foreach (ButtonSwitchConfig config in _buttonConfigs)
		{
			ChangeButtonToXbox(config);
		}

		foreach (ButtonSpriteConfig config in _buttonSpriteConfigs)
		{
			ChangeButtonToXbox(config);
		}
	}

	public void ChangeAllButtonIconsToKeyboardIcon()
	{
		foreach (ButtonSwitchConfig config in _buttonConfigs)
		{
			ChangeButtonToKeyboard(config);
		}

		foreach (ButtonSpriteConfig config in _buttonSpriteConfigs)
		{
			ChangeButtonToKeyboard(config);
		}
	}

	public void ChangeAllButtonIconsToPlayStationIcon()
	{
		foreach (ButtonSwitchConfig config in _buttonConfigs)
		{
			ChangeButtonToPlayStation(config);
		}

		foreach (ButtonSpriteConfig config in _buttonSpriteConfigs)
		{
			ChangeButtonToPlayStation(config);
		}
	}

	public void ChangeAllButtonIconsToSwitchIcon()
	{
		foreach (ButtonSwitchConfig config in _buttonConfigs)
		{
			ChangeButtonToSwitch(config);
		}

		foreach (ButtonSpriteConfig config in _buttonSpriteConfigs)
		{
			ChangeButtonToSwitch(config);
		}
	}

	void ChangeButtonToKeyboard(ButtonSwitchConfig config) { ChangeButtonToPlatform(config, SupportedControllerLayout.KEYBOARD); }
	void ChangeButtonToXbox(ButtonSwitchConfig config) { ChangeButtonToPlatform(config, SupportedControllerLayout.XBOX_ONE); }
	void ChangeButtonToPlayStation(ButtonSwitchConfig config) { ChangeButtonToPlatform(config, SupportedControllerLayout.PLAYSTATION_4); }
	void ChangeButtonToSwitch(ButtonSwitchConfig config) { ChangeButtonToPlatform(config, SupportedControllerLayout.SWITCH); }

	void ChangeButtonToKeyboard(ButtonSpriteConfig config) { ChangeButtonToPlatform(config, SupportedControllerLayout.KEYBOARD); }
	void ChangeButtonToXbox(ButtonSpriteConfig config) { ChangeButtonToPlatform(config, SupportedControllerLayout.XBOX_ONE); }
	void ChangeButtonToPlayStation(ButtonSpriteConfig config) { ChangeButtonToPlatform(config, SupportedControllerLayout.PLAYSTATION_4); }
	void ChangeButtonToSwitch(ButtonSpriteConfig config) { ChangeButtonToPlatform(config, SupportedControllerLayout.SWITCH); }

	/// <summary>
	/// Looks the action up by name in the GUI or the Player action set. If no action resolves, the
	/// config is left untouched. A found sprite resizes the image to the sprite's own rect and
	/// shows it opaque white. With no sprite the image keeps its size but becomes fully
	/// transparent, so no blank white box is drawn.
	/// </summary>
	void ChangeButtonToPlatform(ButtonSwitchConfig config, SupportedControllerLayout platform)
	{
		Sprite outSprite;
		string outText;

		PlayerAction action = null;

		switch (config.target)
		{
			case ButtonSwitchConfig.TargetPlayerActionSet.GUI:
				action = GUIManager.Instance.input.GetPlayerActionByName(config.actionName);
				break;

			case ButtonSwitchConfig.TargetPlayerActionSet.Player:
				action = InputActionsManager.Instance.actions.GetPlayerActionByName(config.actionName);
				break;

			default:
				action = null;
				break;
		}

		if (action != null)
		{
			GetButtonRepresentation(action, out outSprite, out outText, platform);

			if (config.targetImage)
			{
				config.targetImage.sprite = outSprite;
				if (outSprite != null)
					config.targetImage.rectTransform.sizeDelta = outSprite.rect.size;
				if (outSprite != null)
				{
					config.targetImage.color = Color.white;
				}
				else
				{
					config.targetImage.color = new Color32(255, 255, 255, 0);
				}
			}

			if (config.targetText)
			{
				config.targetText.text = outText;
			}
		}
	}

	/// <summary>
	/// actionName may hold several names separated by ';', tried in order until one resolves; for
	/// "A;B", B is looked up only when A is not found. If none resolve, nothing changes.
	/// </summary>
	void ChangeButtonToPlatform(ButtonSpriteConfig config, SupportedControllerLayout platform)
	{
		Sprite outSprite;
		Sprite outline = null;
		string outText;

		PlayerAction action = null;

		string[] actionOptions = config.actionName.Split(';');

		for (int i = 0; action == null && i < actionOptions.Length; i++)
		{
			switch (config.target)
			{
				case ButtonSpriteConfig.TargetPlayerActionSet.GUI:
					action = GUIManager.Instance.input.GetPlayerActionByName(actionOptions[i]);
					break;

				case ButtonSpriteConfig.TargetPlayerActionSet.Player:
					action = InputActionsManager.Instance.actions.GetPlayerActionByName(actionOptions[i]);
					break;

				default:
					action = null;
					break;
			}
		}

		if (action != null)
		{
			GetButtonRepresentation(action, out outSprite, out outline, out outText, platform);

			if (config.targetSprite)
			{
				config.targetSprite.sprite = outSprite;
				// DOFade with zero duration sets alpha at once. A found sprite keeps the current
				// alpha if it is above zero and uses 1 otherwise, and a missing sprite gets alpha
				// 0. SetUpdate(true) makes the tween ignore Time.timeScale, so it still applies
				// while the game is paused.
				config.targetSprite.DOFade(outSprite ? (config.targetSprite.color.a > 0f ? config.targetSprite.color.a : 1f) : 0f, 0f).SetUpdate(true);
				config.targetSprite.transform.localScale = Vector3.one;
			}

			if (config.targetOutlineSprite)
			{
				config.targetOutlineSprite.sprite = outline;
				config.targetOutlineSprite.transform.localScale = Vector3.one;
			}

			if (config.targetText)
			{
				config.targetText.text = outText;
			}
		}
	}

	/// <summary>
	/// Keyboard or mouse input maps to KEYBOARD, device input to the active device's style, and
	/// anything else to GENERIC. The event is raised only when the layout actually changes and
	/// something is subscribed.
	/// </summary>
	void HeroMerchantActions_OnLastInputTypeChanged(BindingSourceType type)
	{
		var newPlatform = currentPlatform;

		if (type == BindingSourceType.KeyBindingSource ||
		    type == BindingSourceType.MouseBindingSource)
		{
			newPlatform = SupportedControllerLayout.KEYBOARD;
		}
		else if (type == BindingSourceType.DeviceBindingSource)
		{
			var style = InputManager.ActiveDevice.DeviceStyle;
			newPlatform = GetPlatformByDeviceStyle(style);
		}
		else
		{
			newPlatform = SupportedControllerLayout.GENERIC;
		}

		if (newPlatform != currentPlatform && OnPlatformChange != null)
		{
			OnPlatformChange.Invoke(newPlatform);
		}
	}
	
	/// <summary>
	/// PlayStation 2, 3 and 4 styles all use the PLAYSTATION_4 art. Every style not listed, like
	/// the two Xbox styles, falls back to XBOX_ONE.
	/// </summary>
	private static SupportedControllerLayout GetPlatformByDeviceStyle(InputDeviceStyle style)
	{
		switch (style)
		{
			case InputDeviceStyle.PlayStation2:
				return SupportedControllerLayout.PLAYSTATION_4;
			case InputDeviceStyle.PlayStation3:
				return SupportedControllerLayout.PLAYSTATION_4;
			case InputDeviceStyle.PlayStation4:
				return SupportedControllerLayout.PLAYSTATION_4;
			case InputDeviceStyle.NintendoSwitch:
				return SupportedControllerLayout.SWITCH;
			case InputDeviceStyle.Xbox360:
				return SupportedControllerLayout.XBOX_ONE;
			case InputDeviceStyle.XboxOne:
				return SupportedControllerLayout.XBOX_ONE;
			default:
				return SupportedControllerLayout.XBOX_ONE;
		}
	}

	/// <summary>
	/// A device named "None" leaves the layout unchanged, so the prompts stay as they are.
	/// </summary>
	void InputManager_OnActiveDeviceChanged(InputDevice device)
	{
		var newPlatform = currentPlatform;

		if (device.Name != "None")
		{
			var style = device.DeviceStyle;
			newPlatform = GetPlatformByDeviceStyle(style);
		}

		if (newPlatform != currentPlatform && OnPlatformChange != null)
		{
			OnPlatformChange(newPlatform);
		}
	}

	/// <summary>
	/// Walks the action's unfiltered bindings in order and stops at the first one that yields a
	/// result. Key and mouse bindings are only considered for the KEYBOARD layout, and device
	/// bindings only for the other layouts. If no binding matches, the sprite is null and the text
	/// is empty.
	/// </summary>
	public void GetButtonRepresentation(PlayerAction action, out Sprite outSprite, out string outText, SupportedControllerLayout platform = SupportedControllerLayout.COUNT)
	{
		outSprite = null;
		outText = string.Empty;

		if (platform == SupportedControllerLayout.COUNT)
		{
			platform = currentPlatform;
		}

		foreach (BindingSource source in action.UnfilteredBindings)
		{
			KeyBindingSource keySource = source as KeyBindingSource;
			if (keySource != null && platform == SupportedControllerLayout.KEYBOARD)
			{
				KeyboardButtonsEntry entry = null;

				// Each pass overwrites entry, so for a key combination only the last included
				// key's lookup counts.
				for (int i = 0; i < keySource.Control.IncludeCount; i++)
				{
					entry = buttonSprites[keySource.Control.GetInclude(i)] as KeyboardButtonsEntry;
				}

				// An unmapped key falls back to the default keyboard sprite and gets a text label
				// drawn over it.
				outSprite = entry == null ? buttonSprites.defaultKeyboardSprite : entry.sprite;

				if (entry != null)
				{
					outText = string.Empty;
				}
				else
				{
					// The label comes from the control's string. If its second word parses as an
					// integer, only that number is kept; otherwise the string is cut to three
					// characters, so a name such as "Num 7" would show "7" and "Escape" would show
					// "Esc".
					outText = keySource.Control.ToString();
					var a = outText.Split(' ');

					var maybeNumber = -1;
					if (a.Length > 1 && int.TryParse(a[1], out maybeNumber))
					{
						outText = maybeNumber.ToString();
					}
					else if (outText.Length > 3)
					{
						outText = outText.Substring(0, 3);
					}
				}

				// If neither a sprite nor text was produced, the loop moves on to the next
				// binding.
				if (outSprite != null || !string.IsNullOrEmpty(outText))
				{
					break;
				}
			}

			MouseBindingSource mouseSource = source as MouseBindingSource;
			if (mouseSource != null && platform == SupportedControllerLayout.KEYBOARD)
			{
				// Buttons from Button4 upward also get a number label taken from their offset:
				// Button4 gives "4" and Button5 gives "5". Lower buttons show only their sprite.
				MouseButtonsEntry entry = buttonSprites[mouseSource.Control];

				outSprite = entry.sprite;
				if (entry.button >= Mouse.Button4)
				{
					outText = ((int) mouseSource.Control - (int)Mouse.Button4 + 4).ToString();
				}
				else
				{
					outText = string.Empty;
				}

				if (outSprite != null)
				{
					break;
				}
			}

			DeviceBindingSource deviceSource = source as DeviceBindingSource;
			if (deviceSource != null && platform != SupportedControllerLayout.KEYBOARD)
			{
				ControllerButtonsEntry entry = buttonSprites[deviceSource.Control];

				// The sprites array is indexed by the layout enum's integer value, so each entry
				// must list its sprites in SupportedControllerLayout order. A null slot lets the
				// next binding be tried.
				outSprite = entry.sprites[(int)platform];

				if (outSprite != null)
				{
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Same selection as the overload above, but it also returns an outline. Key bindings get the
	/// default keyboard outline, and device bindings get the entry's device outline. Unlike the
	/// other overload, it stops at the first device binding even when that layout's sprite is null.
	/// </summary>
	public void GetButtonRepresentation(PlayerAction action, out Sprite outSprite, out Sprite outline, out string outText, SupportedControllerLayout platform = SupportedControllerLayout.COUNT)
	{
		outSprite = null;
		outline   = null;
		outText   = string.Empty;

		if (platform == SupportedControllerLayout.COUNT)
		{
			platform = currentPlatform;
		}

		foreach (BindingSource source in action.UnfilteredBindings)
		{
			KeyBindingSource keySource = source as KeyBindingSource;
			if (keySource != null && platform == SupportedControllerLayout.KEYBOARD)
			{
				KeyboardButtonsEntry entry = null;

				for (int i = 0; i < keySource.Control.IncludeCount; i++)
					entry = buttonSprites[keySource.Control.GetInclude(i)] as KeyboardButtonsEntry;

				outSprite = entry == null ? buttonSprites.defaultKeyboardSprite : entry.sprite;

				if (entry != null)
				{
					outText = string.Empty;
				}
				else
				{
					outText = keySource.Control.ToString();
					var a = outText.Split(' ');

					var maybeNumber = -1;
					if (a.Length > 1 && int.TryParse(a[1], out maybeNumber))
						outText = maybeNumber.ToString();
					else if (outText.Length > 3)
						outText = outText.Substring(0, 3);
				}

				outline = buttonSprites.defaultKeyboardOutlineSprite;

				if (outSprite != null || !string.IsNullOrEmpty(outText))
					break;
			}

			MouseBindingSource mouseSource = source as MouseBindingSource;
			if (mouseSource != null && platform == SupportedControllerLayout.KEYBOARD)
			{
				MouseButtonsEntry entry = buttonSprites[mouseSource.Control];

				outSprite = entry.sprite;
				
				if (entry.button >= Mouse.Button4)
					outText = ((int) mouseSource.Control - (int)Mouse.Button4 + 4).ToString();
				else
					outText = string.Empty;

				if (outSprite != null)
					break;
			}

			DeviceBindingSource deviceSource = source as DeviceBindingSource;
			if (deviceSource != null && platform != SupportedControllerLayout.KEYBOARD)
			{
				ControllerButtonsEntry entry = buttonSprites[deviceSource.Control];

				outSprite  = entry.sprites[(int)platform];
				outline    = entry.outlineSpriteDevice;
				
				break;
			}
		}
	}
}
