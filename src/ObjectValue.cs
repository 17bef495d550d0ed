/*
 * Stores an arbitrary object under type code 8. CombineWith takes the other value's value type and
 * raw value, so it accepts any DynamicValue kind without a type switch.
 */
using System.Runtime.CompilerServices;

internal sealed class ObjectValue : DynamicValue
{
	private object objectValue;

	[SpecialName]
	public override object GetRawValue()
	{
		return Value();
	}

	[SpecialName]
	public override void SetRawValue(object rawValue)
	{
		Value(rawValue);
	}

	public ObjectValue()
		: base(8)
	{
	}

	public object Value()
	{
		return objectValue;
	}

	public void Value(object newValue)
	{
		objectValue = newValue;
	}

	public override DynamicValue CombineWith(DynamicValue other)
	{
		SetValueType(other.GetValueType());
		Value(other.GetRawValue());
		return this;
	}

	public override DynamicValue Copy()
	{
		ObjectValue copy = new ObjectValue();
		copy.Value(objectValue);
		copy.SetValueType(GetValueType());
		return copy;
	}
}
