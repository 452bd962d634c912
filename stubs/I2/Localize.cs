// Stand-in for the I2 Localization plug-in (I2.Loc.Localize and I2.Loc.EventCallback): the component
// that shows the translation of its term on the text component beside it. A term with no translation
// leaves the text as it is. The callback named by LocalizeCallBack runs after each lookup and may
// change Localize.MainTranslation before it is shown.
using System;
using System.Reflection;
using UnityEngine;

namespace I2.Loc
{
	/// <summary>A method called by name on a target component.</summary>
	[Serializable]
	public class EventCallback
	{
		public Component Target;
		public string MethodName = string.Empty;

		public bool HasCallback()
		{
			return Target != null && !string.IsNullOrEmpty(MethodName);
		}

		/// <summary>Calls MethodName on Target, with the sender when the method takes one argument.</summary>
		public void Execute(UnityEngine.Object Sender = null)
		{
			if (!HasCallback())
			{
				return;
			}
			for (Type type = Target.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name != MethodName)
					{
						continue;
					}
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == 0)
					{
						method.Invoke(Target, null);
						return;
					}
					if (parameters.Length == 1 && (Sender == null || parameters[0].ParameterType.IsInstanceOfType(Sender)))
					{
						method.Invoke(Target, new object[] { Sender });
						return;
					}
				}
			}
		}
	}

	public class Localize : MonoBehaviour
	{
		public string mTerm = string.Empty;
		public string mTermSecondary = string.Empty;
		[NonSerialized] public string FinalTerm;
		[NonSerialized] public string FinalSecondaryTerm;

		/// <summary>The component that shows the translation (a text component, found when unset).</summary>
		public UnityEngine.Object mTarget;

		public EventCallback LocalizeCallBack = new EventCallback();
		public bool AlwaysForceLocalize;
		public bool AllowLocalizedParameters = true;

		/// <summary>The translations being applied; callbacks may change them.</summary>
		public static string MainTranslation;
		public static string SecondaryTranslation;
		public static string CallBackTerm;
		public static string CallBackSecondaryTerm;
		public static Localize CurrentLocalizeComponent;

		private string LastLocalizedLanguage;
		private PropertyInfo mTextProperty;

		public string Term
		{
			get { return mTerm; }
			set { SetTerm(value); }
		}

		private void OnEnable()
		{
			OnLocalize();
		}

		public void SetTerm(string primary)
		{
			if (!string.IsNullOrEmpty(primary))
			{
				FinalTerm = mTerm = primary;
			}
			OnLocalize(true);
		}

		public void SetTerm(string primary, string secondary)
		{
			if (!string.IsNullOrEmpty(primary))
			{
				FinalTerm = mTerm = primary;
			}
			FinalSecondaryTerm = mTermSecondary = secondary;
			OnLocalize(true);
		}

		/// <summary>
		/// Looks up the term in the current language, lets the callback adjust the result, fills the
		/// {[PARAM]} values and shows it. Nothing happens while there is no language; a term without
		/// translation gives a null MainTranslation and the text is kept. The term "-" turns the
		/// lookup off.
		/// </summary>
		public void OnLocalize(bool Force = false)
		{
			if (!Force && (!enabled || gameObject == null || !gameObject.activeInHierarchy))
			{
				return;
			}
			if (string.IsNullOrEmpty(LocalizationManager.CurrentLanguage))
			{
				return;
			}
			if (!AlwaysForceLocalize && !Force && !LocalizeCallBack.HasCallback() && LastLocalizedLanguage == LocalizationManager.CurrentLanguage)
			{
				return;
			}
			LastLocalizedLanguage = LocalizationManager.CurrentLanguage;

			if (string.IsNullOrEmpty(FinalTerm) || string.IsNullOrEmpty(FinalSecondaryTerm))
			{
				GetFinalTerms(out FinalTerm, out FinalSecondaryTerm);
			}
			bool hasTerm = !string.IsNullOrEmpty(FinalTerm);
			bool hasSecondary = !string.IsNullOrEmpty(FinalSecondaryTerm);
			if (!hasTerm && !hasSecondary)
			{
				return;
			}

			CallBackTerm = FinalTerm;
			CallBackSecondaryTerm = FinalSecondaryTerm;
			MainTranslation = (!hasTerm || FinalTerm == "-") ? null : LocalizationManager.GetTranslation(FinalTerm, false);
			SecondaryTranslation = (!hasSecondary || FinalSecondaryTerm == "-") ? null : LocalizationManager.GetTranslation(FinalSecondaryTerm, false);

			CurrentLocalizeComponent = this;
			LocalizeCallBack.Execute(this);
			LocalizationManager.ApplyLocalizationParams(ref MainTranslation, gameObject, AllowLocalizedParameters);

			if (!FindTarget())
			{
				return;
			}
			// The secondary term names a font or material; there are no fonts here, so only the text is set.
			if (MainTranslation != null && mTextProperty != null && (string)mTextProperty.GetValue(mTarget) != MainTranslation)
			{
				mTextProperty.SetValue(mTarget, MainTranslation);
			}
		}

		/// <summary>
		/// Finds the component to localize: the first one beside this with a writable string "text"
		/// (a UI text, a text mesh...), else the first one showing a sprite.
		/// </summary>
		public bool FindTarget()
		{
			if (mTarget != null)
			{
				if (mTextProperty == null)
				{
					mTextProperty = GetTextProperty(mTarget.GetType());
				}
				return true;
			}
			UnityEngine.Object spriteTarget = null;
			foreach (Component component in GetComponents<Component>())
			{
				if (component == null || component == this)
				{
					continue;
				}
				PropertyInfo text = GetTextProperty(component.GetType());
				if (text != null)
				{
					mTarget = component;
					mTextProperty = text;
					return true;
				}
				if (spriteTarget == null && component.GetType().GetProperty("sprite", BindingFlags.Instance | BindingFlags.Public) != null)
				{
					spriteTarget = component;
				}
			}
			mTarget = spriteTarget;
			return mTarget != null;
		}

		/// <summary>The terms in use: mTerm, or the target's current text when no term is set.</summary>
		public void GetFinalTerms(out string primaryTerm, out string secondaryTerm)
		{
			primaryTerm = mTerm;
			secondaryTerm = mTermSecondary;
			if (string.IsNullOrEmpty(primaryTerm) && FindTarget() && mTextProperty != null)
			{
				primaryTerm = (string)mTextProperty.GetValue(mTarget);
			}
		}

		private static PropertyInfo GetTextProperty(Type type)
		{
			PropertyInfo property = type.GetProperty("text", BindingFlags.Instance | BindingFlags.Public, null, typeof(string), Type.EmptyTypes, null);
			return property != null && property.CanRead && property.CanWrite ? property : null;
		}
	}
}
