/*
 * Base for operand values that hold no raw value: reading or writing it throws
 * InvalidOperationException unless a subclass overrides these methods.
 */
using System;

internal abstract class AbstractOperand : DynamicValue
{
    public AbstractOperand(int intEnumType) : base(intEnumType)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override object GetRawValue()
    {
        throw new InvalidOperationException();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override void SetRawValue(object value)
    {
        throw new InvalidOperationException();
    }
}
