// Stand-ins for the protection runtime's missing DynamicValue parts: the type codes
// (DynamicValue.Types, as the subclasses' casts fix them) and the value classes ByteValue2 (byte),
// ByteVariant (short), CharValue (float), DateValue (double) and ArrayValue (array) that the
// interpreter uses. Their code is not in this build: every member refuses.
using System;

abstract partial class DynamicValue
{
	internal static class Types
	{
		internal const int Boolean = 0, Decimal = 6, UIntPtr = 7, SByte = 8, Int16 = 10, Void = 14, Object = 15, Double = 16,
			Empty = 19, Byte = 20, Char = 21, Int64 = 23, Single = 24, IntPtr = 25, Int32 = 26;
	}
}

internal sealed class ByteValue2 : DynamicValue
{
	public ByteValue2() : base(21) { }
	public byte GetValue() => throw ProtectedCode.Missing();
	public byte dlt() => throw ProtectedCode.Missing();
	public void dlt(byte value) => throw ProtectedCode.Missing();
	public override object GetRawValue() => throw ProtectedCode.Missing();
	public override void SetRawValue(object value) => throw ProtectedCode.Missing();
	public override DynamicValue CombineWith(DynamicValue other) => throw ProtectedCode.Missing();
	public override DynamicValue Copy() => throw ProtectedCode.Missing();
}

internal sealed class ByteVariant : DynamicValue
{
	public ByteVariant() : base(6) { }
	public short GetValue() => throw ProtectedCode.Missing();
	public short wb() => throw ProtectedCode.Missing();
	public override object GetRawValue() => throw ProtectedCode.Missing();
	public override void SetRawValue(object value) => throw ProtectedCode.Missing();
	public override DynamicValue CombineWith(DynamicValue other) => throw ProtectedCode.Missing();
	public override DynamicValue Copy() => throw ProtectedCode.Missing();
}

internal sealed class CharValue : DynamicValue
{
	public CharValue() : base(0) { }
	public float GetValue() => throw ProtectedCode.Missing();
	public float dai() => throw ProtectedCode.Missing();
	public void dai(float value) => throw ProtectedCode.Missing();
	public override object GetRawValue() => throw ProtectedCode.Missing();
	public override void SetRawValue(object value) => throw ProtectedCode.Missing();
	public override DynamicValue CombineWith(DynamicValue other) => throw ProtectedCode.Missing();
	public override DynamicValue Copy() => throw ProtectedCode.Missing();
}

internal sealed class DateValue : DynamicValue
{
	public DateValue() : base(14) { }
	public double GetValue() => throw ProtectedCode.Missing();
	public double aus() => throw ProtectedCode.Missing();
	public void aus(double value) => throw ProtectedCode.Missing();
	public override object GetRawValue() => throw ProtectedCode.Missing();
	public override void SetRawValue(object value) => throw ProtectedCode.Missing();
	public override DynamicValue CombineWith(DynamicValue other) => throw ProtectedCode.Missing();
	public override DynamicValue Copy() => throw ProtectedCode.Missing();
}

internal sealed class ArrayValue : DynamicValue
{
	public ArrayValue() : base(1) { }
	public void um(Array value) => throw ProtectedCode.Missing();
	public override object GetRawValue() => throw ProtectedCode.Missing();
	public override void SetRawValue(object value) => throw ProtectedCode.Missing();
	public override DynamicValue CombineWith(DynamicValue other) => throw ProtectedCode.Missing();
	public override DynamicValue Copy() => throw ProtectedCode.Missing();
}
