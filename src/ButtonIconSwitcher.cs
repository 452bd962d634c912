/*
 * Registers this object's Image and/or Text with ButtonPlatformIconManager under a button type, an
 * action name and a target action set, and unregisters on destroy. Context-menu helpers set
 * actionName and build a child label.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class ButtonIconSwitcher : MonoBehaviour {
	private ButtonSwitchConfig _config;
	public InputControlType button;
	public string actionName;
	public ButtonSwitchConfig.TargetPlayerActionSet target;
	public bool useFitter = true;

	[ContextMenu("Fix")]
	void Fix() {
		// Copies the button's enum name into actionName.
		actionName = button.ToString();
	}
	
	void Start() {
		// With no button, nothing is registered and _config stays null, so OnDestroy skips
		// unregistering.
		if (button!=InputControlType.None) {
			_config = new ButtonSwitchConfig();
			_config.targetImage = GetComponent<Image>();
			_config.targetText = GetComponent<Text>();
			_config.button = button;
			_config.actionName = actionName;
			_config.target = target;

			// A size fitter makes the text take its preferred size; it is used only when a Text
			// exists and useFitter is set.
			if (_config.targetText && useFitter) {
				ContentSizeFitter sizeFitter = _config.targetText.GetOrAddComponent<ContentSizeFitter>();
				sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
			
			ButtonPlatformIconManager.Instance.RegisterButton(_config);
		}
		else {
			Debug.LogWarning("ButtonIconSwitcher "+name+" - Has button type");
		}
	}
	
	void OnDestroy() {
		if (_config!=null){
			ButtonPlatformIconManager.Instance.UnregisterButton(_config);
		}
	}

	[ContextMenu("Fix Label")]
	void FixLabel() {
		Font font = null;
		GameObject label;
		if (transform.Find("Text")) {
			label = transform.Find("Text").gameObject;
		}
		else {
			label = gameObject.AddChild("Text", true, typeof(RectTransform), typeof(Text), typeof(ButtonIconSwitcher));
		}
		
		Text text = label.GetOrAddComponent<Text>();
		text.font = font;
		text.fontSize = 16;
		text.alignment = TextAnchor.MiddleCenter;
		text.rectTransform.sizeDelta = new Vector2(32, 32);
		text.rectTransform.anchoredPosition = new Vector2(0, 3);
		
		ButtonIconSwitcher switcher = label.GetOrAddComponent<ButtonIconSwitcher>();
		switcher.button = button;
		switcher.Fix();
	}
}
