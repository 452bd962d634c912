/*
 * Builds a ButtonSpriteConfig in Start from the assigned renderers, text and input identifiers. It
 * registers that config with ButtonPlatformIconManager.Instance, and OnDestroy passes the same
 * instance to UnregisterButtonSprite. When button is InputControlType.None, Start logs a warning
 * and registers nothing.
 */
using UnityEngine;
using InControl;


public class ButtonSpriteSwitcher : MonoBehaviour {

	#region private vars

	/// <summary>
	/// Created in Start and kept so that the same instance goes to both the register call and the
	/// unregister call.
	/// </summary>
	private ButtonSpriteConfig _config;

	#endregion

	#region public vars

	public InputControlType button;
	public string actionName;
	public ButtonSpriteConfig.TargetPlayerActionSet target;

	public SpriteRenderer icon;
	public SpriteRenderer iconOutline;
	public TextMesh Text;

	#endregion

	#region private functions

	/// <summary>
	/// Editor context-menu helper that copies the enum name into actionName, e.g. Action1 becomes
	/// "Action1".
	/// </summary>
	[ContextMenu("Fix")]
	private void Fix() {
		actionName = button.ToString();
	}

	private void Start() {
		if(button != InputControlType.None) {
			_config = new ButtonSpriteConfig();
			_config.targetSprite = icon;
			_config.targetOutlineSprite = iconOutline;
			_config.targetText = Text;
			_config.button = button;
			_config.actionName = actionName;
			_config.target = target;

			if(_config.targetText) {
				// Sizes the text's object to its preferred width and height.
				UnityEngine.UI.ContentSizeFitter fitter = _config.targetText.GetOrAddComponent<UnityEngine.UI.ContentSizeFitter>();
				fitter.horizontalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
				fitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
			}

			ButtonPlatformIconManager.Instance.RegisterButtonSprite(_config);
		}
		else {
			Debug.LogWarning("ButtonIconSwitcher " + name + " - Has button type");
		}
	}

	private void OnDestroy() {
		ButtonPlatformIconManager.Instance.UnregisterButtonSprite(_config);
	}

	/// <summary>
	/// Editor context-menu helper that reuses a child named Text or adds one. It gives that child a
	/// 16-point centred 32x32 label raised by 3 units and binds a ButtonIconSwitcher to this
	/// button.
	/// </summary>
	[ContextMenu("Fix Label")]
	private void FixLabel() {
		Font font = null;

		GameObject labelGo = null;
		if(transform.Find("Text")) {
			labelGo = transform.Find("Text").gameObject;
		}
		else {
			labelGo = gameObject.AddChild("Text", true, new System.Type[] {typeof(RectTransform), typeof(UnityEngine.UI.Text), typeof(ButtonIconSwitcher)});
		}

		UnityEngine.UI.Text label = labelGo.GetOrAddComponent<UnityEngine.UI.Text>();
		label.font = font;
		label.fontSize = 16;
		label.alignment = TextAnchor.MiddleCenter;

		label.rectTransform.sizeDelta = new Vector2(32f, 32f);
		label.rectTransform.anchoredPosition = new Vector2(0f, 3f);

		ButtonIconSwitcher labelTextChanger = labelGo.GetOrAddComponent<ButtonIconSwitcher>();
		labelTextChanger.button = button;
	}

	#endregion
}
