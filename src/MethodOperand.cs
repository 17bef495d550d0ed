/*
 * Holds a reflected method as an operand value of type code 18 and exposes it as the raw value and
 * through its native entry point.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

internal sealed class MethodOperand : DynamicValue
{
    private MethodBase method;

    public MethodOperand() : base(18)
    {
    }

    public MethodBase GetMethod()
    {
        return method;
    }

    public void SetMethod(MethodBase value)
    {
        method = value;
    }

    public IntPtr GetMethodPointer()
    {
        // Throws NullReferenceException when no method has been set.
        return GetMethod().MethodHandle.GetFunctionPointer();
    }

    [SpecialName]
    public override object GetRawValue()
    {
        return GetMethod();
    }

    [SpecialName]
    public override void SetRawValue(object value)
    {
        SetMethod((MethodBase) value);
    }

    public override DynamicValue CombineWith(DynamicValue other)
    {
        SetValueType(other.GetValueType());
        // The value type is copied before the type check, so a mismatched operand still changes it
        // before ArgumentOutOfRangeException is thrown.
        SetMethod(other.GetTypeCode() != 18 ? throw new ArgumentOutOfRangeException() : ((MethodOperand) other).GetMethod());
        return this;
    }

    public override DynamicValue Copy()
    {
        // The copy shares the same MethodBase reference.
        var copy = new MethodOperand();
        copy.SetMethod(method);
        copy.SetValueType(GetValueType());
        return copy;
    }
}
