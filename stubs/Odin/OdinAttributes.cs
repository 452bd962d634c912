// Stand-in for the Odin Inspector plug-in (Sirenix.OdinInspector): the inspector attributes the game's
// scripts carry. They only describe how the editor draws a field or method, so here they hold their
// arguments and do nothing else.
using System;

namespace Sirenix.OdinInspector
{
	public enum ButtonSizes
	{
		Small = 0,
		Medium = 22,
		Large = 31,
		Gigantic = 62,
	}

	public enum InlineEditorModes
	{
		/// <summary>
		/// Only GUIOnly is defined in this stub, unlike Odin, whose enum also has modes that draw
		/// the inline editor with a header, a preview or the full editor.
		/// </summary>
		GUIOnly,
	}

	public enum InlineEditorObjectFieldModes
	{
		/// <summary>
		/// Only Boxed and Foldout are defined in this stub, unlike Odin, whose enum also has Hidden
		/// and CompletelyHidden for hiding the object field.
		/// </summary>
		Boxed,
		Foldout,
	}

	/// <summary>Base of the group attributes (BoxGroup, FoldoutGroup, HorizontalGroup).</summary>
	public abstract class PropertyGroupAttribute : Attribute
	{
		public string GroupID;
		public string GroupName;
		public float Order;

		protected PropertyGroupAttribute(string groupId, float order)
		{
			GroupID = groupId;
			Order = order;
			int slash = groupId == null ? -1 : groupId.LastIndexOf('/');
			GroupName = slash < 0 ? groupId : groupId.Substring(slash + 1);
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class BoxGroupAttribute : PropertyGroupAttribute
	{
		public bool ShowLabel;
		public bool CenterLabel;

		public BoxGroupAttribute(string group, bool showLabel = true, bool centerLabel = false, float order = 0)
			: base(group, order)
		{
			ShowLabel = showLabel;
			CenterLabel = centerLabel;
		}

		public BoxGroupAttribute() : this("_DefaultBoxGroup", false) { }
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class FoldoutGroupAttribute : PropertyGroupAttribute
	{
		public FoldoutGroupAttribute(string groupName, float order = 0) : base(groupName, order) { }
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class HorizontalGroupAttribute : PropertyGroupAttribute
	{
		public float Width;
		public int MarginLeft;
		public int MarginRight;

		public HorizontalGroupAttribute(string group, float width = 0, int marginLeft = 0, int marginRight = 0, float order = 0)
			: base(group, order)
		{
			Width = width;
			MarginLeft = marginLeft;
			MarginRight = marginRight;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class TitleAttribute : Attribute
	{
		public string Title;
		public string Subtitle;
		public bool Bold;
		public bool HorizontalLine;

		public TitleAttribute(string title, string subtitle = null, bool horizontalLine = true, bool bold = true)
		{
			Title = title;
			Subtitle = subtitle;
			HorizontalLine = horizontalLine;
			Bold = bold;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class PropertyTooltipAttribute : Attribute
	{
		public string Tooltip;

		public PropertyTooltipAttribute(string tooltip)
		{
			Tooltip = tooltip;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class ShowIfAttribute : Attribute
	{
		public string MemberName;
		public object Value;
		public bool Animate;

		public ShowIfAttribute(string memberName, bool animate = true)
		{
			MemberName = memberName;
			Animate = animate;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class DisableIfAttribute : Attribute
	{
		public string MemberName;
		public object Value;

		public DisableIfAttribute(string memberName)
		{
			MemberName = memberName;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class DisableInPlayModeAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class DisableInEditorModeAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class ReadOnlyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class PropertySpaceAttribute : Attribute
	{
		public float SpaceBefore;

		public PropertySpaceAttribute()
		{
			SpaceBefore = 8f;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class LabelTextAttribute : Attribute
	{
		public string Text;

		public LabelTextAttribute(string text)
		{
			Text = text;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class SuffixLabelAttribute : Attribute
	{
		public string Label;
		public bool Overlay;

		public SuffixLabelAttribute(string label, bool overlay = false)
		{
			Label = label;
			Overlay = overlay;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class MinMaxSliderAttribute : Attribute
	{
		public float MinValue;
		public string MaxMember;
		public bool ShowFields;

		public MinMaxSliderAttribute(float minValue, string maxMember, bool showFields = false)
		{
			MinValue = minValue;
			MaxMember = maxMember;
			ShowFields = showFields;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class PropertyRangeAttribute : Attribute
	{
		public double Min;
		public double Max;

		public PropertyRangeAttribute(double min, double max)
		{
			Min = min < max ? min : max;
			Max = min < max ? max : min;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class AssetListAttribute : Attribute
	{
		public bool AutoPopulate;
		public string Path;
		public string CustomFilterMethod;
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class InlineEditorAttribute : Attribute
	{
		public InlineEditorModes Mode;
		public InlineEditorObjectFieldModes ObjectFieldMode;

		public InlineEditorAttribute(InlineEditorModes inlineEditorMode = InlineEditorModes.GUIOnly, InlineEditorObjectFieldModes objectFieldMode = InlineEditorObjectFieldModes.Boxed)
		{
			Mode = inlineEditorMode;
			ObjectFieldMode = objectFieldMode;
		}

		public InlineEditorAttribute(InlineEditorObjectFieldModes objectFieldMode)
			: this(InlineEditorModes.GUIOnly, objectFieldMode) { }
	}

	/// <summary>Draws a method as a button in the inspector.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class ButtonAttribute : Attribute
	{
		public int ButtonHeight;

		public ButtonAttribute() { }

		public ButtonAttribute(ButtonSizes size)
		{
			ButtonHeight = (int)size;
		}
	}
}
