using System;

sealed class ULongValue : DynamicValue
{
    ulong storedValue;

    /// <summary>
    /// The base type tag is Int64 although the stored value is unsigned 64-bit.
    /// </summary>
    public ULongValue()
        : base(DynamicValue.Types.Int64)
    {
    }

    public ulong GetValue()
    {
        return storedValue;
    }

    public void SetValue(ulong value)
    {
        storedValue = value;
    }

    public override object GetRawValue()
    {
        return GetValue();
    }

    /// <summary>
    /// Casts from signed or floating types are unchecked, so negative input wraps. For example,
    /// (short)-1 becomes 18446744073709551615. Other types go through Convert, which throws
    /// OverflowException when the value is out of range.
    /// </summary>
    public override void SetRawValue(object value)
    {
        if (value is short)
        {
            SetValue((ulong)((short)value));
            return;
        }
        if (value is int)
        {
            SetValue((ulong)((int)value));
            return;
        }
        if (value is long)
        {
            SetValue((ulong)((long)value));
            return;
        }
        if (value is float)
        {
            // Floating-point values are truncated toward zero, so 3.9f becomes 3.
            SetValue((ulong)((float)value));
            return;
        }
        if (value is double)
        {
            SetValue((ulong)((double)value));
            return;
        }
        SetValue(Convert.ToUInt64(value));
    }

    public override DynamicValue Copy()
    {
        ULongValue copy = new ULongValue();
        copy.SetValue(storedValue);
        copy.SetValueType(GetValueType());
        return copy;
    }

    /// <summary>
    /// Takes the value and type of the argument in place and returns this same instance. The cast
    /// chosen for each type code must match the concrete subclass that produces that code.
    /// Otherwise InvalidCastException is thrown.
    /// </summary>
    public override DynamicValue CombineWith(DynamicValue value)
    {
        // The value type is copied before the switch, so it is already changed when the default
        // case throws.
        this.SetValueType(value.GetValueType());
        switch (value.GetTypeCode())
        {
            case DynamicValue.Types.Byte:
                SetValue(Convert.ToByte(((ByteValue)value).GetValue()));
                break;
            case DynamicValue.Types.Char:
                SetValue((ulong)((ByteValue2)value).dlt());
                break;
            case DynamicValue.Types.Decimal:
                SetValue((ulong)((ByteVariant)value).wb());
                break;
            case DynamicValue.Types.Double:
                SetValue((ulong)((IntVariant)value).GetValue());
                break;
            case DynamicValue.Types.Empty:
                SetValue((ulong)((SignedByteValue)value).GetValue());
                break;
            case DynamicValue.Types.IntPtr:
                SetValue((ulong)((UShortValue)value).GetValue());
                break;
            case DynamicValue.Types.Int16:
                SetValue((ulong)((UInt32Value)value).Value());
                break;
            case DynamicValue.Types.Int32:
                SetValue((ulong)((LongValue)value).Value());
                break;
            case DynamicValue.Types.Int64:
                SetValue(((ULongValue)value).GetValue());
                break;
            case DynamicValue.Types.Object:
                SetValue(Convert.ToUInt64(((EnumValue)value).Value()));
                break;
            case DynamicValue.Types.SByte:
                SetValue(Convert.ToUInt64(((ObjectValue)value).Value()));
                break;
            case DynamicValue.Types.Single:
                // Goes through long first, so a negative native value wraps instead of failing.
                SetValue((ulong)(long)((NativeIntValue)value).Value());
                break;
            case DynamicValue.Types.UIntPtr:
                SetValue((ulong)((UnsignedNativeOperand)value).GetNativeValue());
                break;
            case DynamicValue.Types.Boolean:
                SetValue((ulong)((CharValue)value).dai());
                break;
            case DynamicValue.Types.Void:
                SetValue((ulong)((DateValue)value).aus());
                break;
            default:
                // A type code not listed here leaves the stored value unchanged.
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }
}
