/*
 * Holds a native-sized unsigned integer as an operand value of type code 7; CombineWith converts
 * another operand into it by dispatching on that operand's type code.
 */
using System;

internal sealed class UnsignedNativeOperand : DynamicValue
{
    private nuint nativeValue;

    public UnsignedNativeOperand() : base(7)
    {
    }

    public nuint GetNativeValue()
    {
        return nativeValue;
    }

    public void SetNativeValue(nuint value)
    {
        nativeValue = value;
    }

    public override DynamicValue Copy()
    {
        var copy = new UnsignedNativeOperand();
        copy.SetNativeValue(nativeValue);
        copy.SetValueType(GetValueType());
        return copy;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override object GetRawValue()
    {
        return GetNativeValue();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override void SetRawValue(object value)
    {
        // An object that is not a boxed nuint makes the unboxing cast throw InvalidCastException.
        SetNativeValue((nuint) value);
    }

    public override DynamicValue CombineWith(DynamicValue other)
    {
        // The value type is adopted before the dispatch, so an unsupported type code still changes
        // it before ArgumentOutOfRangeException is thrown.
        this.SetValueType(other.GetValueType());
        switch (other.GetTypeCode())
        {
            case 7:
                SetNativeValue(((UnsignedNativeOperand) other).GetNativeValue());
                break;
            case 21:
                // Codes 21, 25 and 10 pass through a 32-bit unsigned value. Codes 16, 26 and 0
                // pass through ulong, where a negative source wraps; e.g. -1 becomes all 64 bits
                // set.
                SetNativeValue((UIntPtr) (uint) ((ByteValue2) other).dlt());
                break;
            case 16:
                SetNativeValue((UIntPtr) (ulong) ((IntVariant) other).GetValue());
                break;
            case 25:
                SetNativeValue((UIntPtr) (uint) ((UShortValue) other).GetValue());
                break;
            case 10:
                SetNativeValue((UIntPtr) ((UInt32Value) other).Value());
                break;
            case 26:
                SetNativeValue((UIntPtr) (ulong) ((LongValue) other).Value());
                break;
            case 23:
                SetNativeValue((UIntPtr) ((ULongValue) other).GetValue());
                break;
            case 8:
                SetNativeValue((nuint) ((ObjectValue) other).Value());
                break;
            case 0:
                SetNativeValue((UIntPtr) (ulong) ((CharValue) other).dai());
                break;
            case 15:
                // Enum values are converted with Convert.ToUInt64 applied to the value returned by
                // Value().
                SetNativeValue(new UIntPtr(Convert.ToUInt64(((EnumValue) other).Value())));
                break;
            case 14:
                SetNativeValue((UIntPtr) (ulong) ((DateValue) other).aus());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
