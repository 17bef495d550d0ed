using System;
using System.Reflection;
using System.Runtime.CompilerServices;

internal sealed class ObjectValueNode : DynamicValue
{
  private object _object;

  #region Constructors

  public ObjectValueNode(object obj) : base(4)
  {
    // Only null or boxed value types are accepted, here and in SetValue.
    if ((obj != null) && !(obj is ValueType))
      throw new ArgumentException();
    _object = obj;
  }

  #endregion Constructors

  #region Properties

  public object GetValue()
  {
    return this._object;
  }

  public void SetValue(object value)
  {
    if (value != null && !(value is ValueType))
      throw new ArgumentException();

    this._object = value;
  }

  public override object GetRawValue()
  {
    return this.GetValue();
  }

  public override void SetRawValue(object value)
  {
    this.SetValue(value);
  }

  #endregion Properties

  #region Non-Public Methods

  // Will return true if the type is a compatible type.
  private static bool IsCompatibleType(Type t)
  {
    // Certain generic types in one namespace are excluded from copying field by field.
    if (t.IsGenericType && (t.Namespace == StringTable.aun(-1748541234)))
    {
      string dType = t.Name;
      if (dType == StringTable.aun(-1748541229) || dType == StringTable.aun(-1748541404))
      {
        return false;
      }
    }

    return true;
  }

  public override DynamicValue CombineWith(DynamicValue other)
  {
    SetValueType(other.GetValueType());
    switch (other.GetTypeCode())
    {
      case 4:
        {
          object pUnion = ((ObjectValueNode)other).GetValue();

          object oUnion = GetValue();
          // Allow for reflection copying if the structure is a value type.
          if (oUnion != null && pUnion != null)
          {
            Type t = oUnion.GetType();
            // Fields are copied only when both values share the same non-primitive, non-enum type.
            // For boxed structs this changes the box held here in place instead of replacing it.
            if (!t.IsPrimitive && !t.IsEnum && t == pUnion.GetType())
            {
              if (IsCompatibleType(t))
              {
                FieldInfo[] fieldInfos = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (FieldInfo fi in fieldInfos)
                {
                  fi.SetValue(oUnion, fi.GetValue(pUnion));
                }

                // This break leaves the switch early, so the boxed object already held is kept and
                // pUnion is never stored.
                break;
              }
            }
          }

          SetValue(pUnion);
          break;
        }
      case 8:
        SetValue(((ObjectValue)other).Value());
        break;
      default:
        SetValue(other.GetRawValue());
        break;
    }
    return this;
  }

  public override DynamicValue Copy()
  {
    // A boxed struct is copied into a new box, so changing either node in place leaves the other.
    var ret = new ObjectValueNode(RuntimeHelpers.GetObjectValue(_object));
    ret.SetValueType(GetValueType());
    return ret;
  }

  #endregion Non-Public Methods
}
