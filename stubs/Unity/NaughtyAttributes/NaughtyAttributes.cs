// Stand-in for Unity's NaughtyAttributes package: inspector attributes. They only carry their arguments (no inspector here).
using System;

namespace NaughtyAttributes
{
	public enum EButtonEnableMode
	{
		Always,
		Editor,
		Playmode
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class ButtonAttribute : Attribute
	{
		public string Text { get; private set; }
		public EButtonEnableMode SelectedEnableMode { get; private set; }

		public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
		{
			Text = text;
			SelectedEnableMode = enabledMode;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class BoxGroupAttribute : Attribute
	{
		public string Name { get; private set; }
		public BoxGroupAttribute(string name = "") { Name = name; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class RequiredAttribute : Attribute
	{
		public string Message { get; private set; }
		public RequiredAttribute(string message = null) { Message = message; }
	}

	/// <summary> Base of ShowIf/HideIf/EnableIf/DisableIf: the names of the conditions (fields, properties or methods). </summary>
	public abstract class ConditionAttribute : Attribute
	{
		public string[] Conditions { get; private set; }
		public bool Inverted { get; protected set; }
		/// <summary>
		/// Takes a single condition name only. The NaughtyAttributes package also has constructors
		/// for several names joined by an EConditionOperator, and one for an enum value; this stub
		/// has neither.
		/// </summary>
		protected ConditionAttribute(string condition) { Conditions = new[] { condition }; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class ShowIfAttribute : ConditionAttribute
	{
		public ShowIfAttribute(string condition) : base(condition) { }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class HideIfAttribute : ConditionAttribute
	{
		public HideIfAttribute(string condition) : base(condition) { Inverted = true; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class DisableIfAttribute : ConditionAttribute
	{
		public DisableIfAttribute(string condition) : base(condition) { Inverted = true; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public class OnValueChangedAttribute : Attribute
	{
		public string CallbackName { get; private set; }
		public OnValueChangedAttribute(string callbackName) { CallbackName = callbackName; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class AllowNestingAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class ShowNonSerializedFieldAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class ReadOnlyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public class InfoBoxAttribute : Attribute
	{
		public string Text { get; private set; }
		/// <summary>
		/// The package's InfoBoxAttribute also takes an EInfoBoxType argument, Normal by default;
		/// this stub keeps only the text.
		/// </summary>
		public InfoBoxAttribute(string text) { Text = text; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class MinMaxSliderAttribute : Attribute
	{
		public float MinValue { get; private set; }
		public float MaxValue { get; private set; }
		public MinMaxSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
	}
}
