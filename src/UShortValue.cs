using System;

internal sealed class UShortValue : DynamicValue
{
	private ushort value;

	public UShortValue()
		: base(25)
	{
	}

	public ushort GetValue()
	{
		return value;
	}

	public void SetValue(ushort @as)
	{
		value = @as;
	}

	public override object GetRawValue()
	{
		return GetValue();
	}

	public override void SetRawValue(object @as)
	{
		if (@as is short)
		{
			SetValue((ushort)(short)@as);
		}
		else if (@as is int)
		{
			SetValue((ushort)(int)@as);
		}
		else if (@as is long)
		{
			SetValue((ushort)(long)@as);
		}
		else if (@as is uint)
		{
			SetValue((ushort)(uint)@as);
		}
		else if (@as is ulong)
		{
			SetValue((ushort)(ulong)@as);
		}
		else if (@as is float)
		{
			SetValue((ushort)(float)@as);
		}
		else if (@as is double)
		{
			SetValue((ushort)(double)@as);
		}
		else
		{
			SetValue(Convert.ToUInt16(@as));
		}
	}

	public override DynamicValue Copy()
	{
		UShortValue copy = new UShortValue();
		copy.SetValue(value);
		copy.SetValueType(GetValueType());
		return copy;
	}

	public override DynamicValue CombineWith(DynamicValue @as)
	{
		SetValueType(@as.GetValueType());
		switch (@as.GetTypeCode())
		{
		case 20:
			SetValue(Convert.ToByte(((ByteValue)@as).GetValue()));
			break;
		case 21:
			SetValue((ushort)((ByteValue2)@as).dlt());
			break;
		case 6:
			SetValue((ushort)((ByteVariant)@as).wb());
			break;
		case 16:
			SetValue((ushort)((IntVariant)@as).GetValue());
			break;
		case 19:
			SetValue((ushort)((SignedByteValue)@as).GetValue());
			break;
		case 25:
			SetValue(((UShortValue)@as).GetValue());
			break;
		case 10:
			SetValue((ushort)((UInt32Value)@as).Value());
			break;
		case 26:
			SetValue((ushort)((LongValue)@as).Value());
			break;
		case 23:
			SetValue((ushort)((ULongValue)@as).GetValue());
			break;
		case 15:
			SetValue(Convert.ToUInt16((object)((EnumValue)@as).Value()));
			break;
		case 8:
			SetValue(Convert.ToUInt16(((ObjectValue)@as).Value()));
			break;
		case 24:
			SetValue((ushort)((IntPtr)((NativeIntValue)@as).Value()).ToInt32());
			break;
		case 7:
			SetValue((ushort)((UIntPtr)((UnsignedNativeOperand)@as).GetNativeValue()).ToUInt32());
			break;
		case 0:
			SetValue((ushort)((CharValue)@as).dai());
			break;
		case 14:
			SetValue((ushort)((DateValue)@as).aus());
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
