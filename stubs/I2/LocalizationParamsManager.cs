// Stand-in for the I2 Localization plug-in (I2.Loc.LocalizationParamsManager and
// ILocalizationParamsManager): named values that fill the {[NAME]} placeholders of the translation
// shown by the Localize component on the same object (or of every translation, when global).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public interface ILocalizationParamsManager
	{
		string GetParameterValue(string Param);
		void SetParameterValue(string Param, string Value, bool localize = true);
	}

	public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
	{
		[Serializable]
		public struct ParamValue
		{
			public string Name;
			public string Value;
		}

		public List<ParamValue> _Params = new List<ParamValue>();
		public bool _IsGlobalManager;

		public string GetParameterValue(string ParamName)
		{
			for (int i = 0; i < _Params.Count; i++)
			{
				if (_Params[i].Name == ParamName)
				{
					return _Params[i].Value;
				}
			}
			return null;
		}

		/// <summary>Sets (or adds) the value; with localize, the Localize beside it shows the text again.</summary>
		public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
		{
			bool found = false;
			for (int i = 0; i < _Params.Count; i++)
			{
				if (_Params[i].Name == ParamName)
				{
					var p = _Params[i];
					p.Value = ParamValue;
					_Params[i] = p;
					found = true;
					break;
				}
			}
			if (!found)
			{
				_Params.Add(new ParamValue { Name = ParamName, Value = ParamValue });
			}
			if (localize)
			{
				OnLocalize();
			}
		}

		public void OnLocalize()
		{
			var loc = GetComponent<Localize>();
			if (loc != null)
			{
				loc.OnLocalize(true);
			}
		}

		private void OnEnable()
		{
			if (_IsGlobalManager && !LocalizationManager.ParamManagers.Contains(this))
			{
				LocalizationManager.ParamManagers.Add(this);
				LocalizationManager.LocalizeAll(true);
			}
		}

		private void OnDisable()
		{
			LocalizationManager.ParamManagers.Remove(this);
		}
	}
}
