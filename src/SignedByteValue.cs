/*
 * Holds one sbyte for the DynamicValue family under type code 19 and converts other values into
 * it. SetRawValue accepts boxed numbers, CombineWith accepts another DynamicValue chosen by its
 * type code, and Copy duplicates both the number and the value type.
 */
using System;

internal sealed class SignedByteValue : DynamicValue
{
    /// <summary>
    /// The only stored number; every setter path ends by writing here through SetValue.
    /// </summary>
    private SByte @int;

    public SignedByteValue() : base(19) { }

    public SByte GetValue() => @int;

    public void SetValue(SByte @setValue) => @int = @setValue;

    [System.Runtime.CompilerServices.SpecialName]
    public override Object GetRawValue() => GetValue();

    [System.Runtime.CompilerServices.SpecialName]
    public override void SetRawValue(Object @value)
    {
        // Integer casts keep the low 8 bits in the default unchecked context, so an Int32 of 200
        // becomes -56, and floating values are truncated toward zero; any other type goes through
        // Convert.ToSByte, which throws on out-of-range input.
        if (@value is Byte) { SetValue((sbyte)((Byte)@value)); return; }
        if (@value is Int16) { SetValue((sbyte)((Int16)@value)); return; }
        if (@value is Int32) { SetValue((sbyte)((Int32)@value)); return; }
        if (@value is Int64) { SetValue((sbyte)((Int64)@value)); return; }
        if (@value is UInt16) { SetValue((sbyte)((UInt16)@value)); return; }
        if (@value is UInt32) { SetValue((sbyte)((UInt32)@value)); return; }
        if (@value is UInt64) { SetValue((sbyte)((UInt64)@value)); return; }
        if (@value is Single) { SetValue((sbyte)((Single)@value)); return; }
        if (@value is Double) { SetValue((sbyte)((Double)@value)); return; }
        SetValue(Convert.ToSByte(@value));
    }

    public override DynamicValue Copy()
    {
        SignedByteValue copy = new SignedByteValue();
        copy.SetValue(@int);
        // Copies the value type too, so the copy matches this instance in both parts.
        copy.SetValueType(GetValueType());
        return copy;
    }

    public override DynamicValue CombineWith(DynamicValue @object)
    {
        // The other value's value type is adopted before the switch, so it has already changed if
        // the conversion below throws.
        this.SetValueType(@object.GetValueType());
        switch (@object.GetTypeCode())
        {
            // Each code maps to the class cast on its line; the Convert.ToSByte cases throw on
            // out-of-range values while the plain casts truncate, and an unknown code throws
            // ArgumentOutOfRangeException.
            case 20: SetValue(Convert.ToSByte((@object as ByteValue).GetValue())); break;
            case 19: SetValue((@object as SignedByteValue).GetValue()); break;
            case 15: SetValue(Convert.ToSByte((@object as EnumValue).Value())); break;
            case 21: SetValue((sbyte)((@object as ByteValue2).GetValue())); break;
            case 6: SetValue((sbyte)((@object as ByteVariant).GetValue())); break;
            case 16: SetValue((sbyte)((@object as IntVariant).GetValue())); break;
            case 25: SetValue((sbyte)((@object as UShortValue).GetValue())); break;
            case 10: SetValue((sbyte)((@object as UInt32Value).Value())); break;
            case 26: SetValue((sbyte)((@object as LongValue).Value())); break;
            case 23: SetValue((sbyte)((@object as ULongValue).GetValue())); break;
            case 8: SetValue(Convert.ToSByte((@object as ObjectValue).Value())); break;
            // Native integers are narrowed to int first, then to sbyte.
            case 24: SetValue((sbyte)(int)((@object as NativeIntValue).Value())); break;
            case 0: SetValue((sbyte)((@object as CharValue).GetValue())); break;
            case 14: SetValue((sbyte)((@object as DateValue).GetValue())); break;
            default: throw new ArgumentOutOfRangeException();
        }
        // Returns this same instance, now changed, rather than a new one.
        return this;
    }
}
