/// <summary>
/// Pairs a value accessor with a stored System.Type; subclasses decide how the value is read,
/// written and compared.
/// </summary>
internal abstract class TypedAccessor : AbstractOperand
{

    System.Type valueType;

    /// <summary>
    /// Gets the stored type.
    /// </summary>
public System.Type GetValueType2()
    {
        return this.valueType;
    }

    /// <summary>
    /// Sets the stored type.
    /// </summary>
public void SetValueType2(System.Type type)
    {
        this.valueType = type;
    }
public TypedAccessor(int code) : base(code)
    {
    }
public abstract object GetValue2();
public abstract void SetValue2(object value);
public abstract bool IsCompatibleWith(TypedAccessor other);
}
