/*
 * Holds one native-size integer under type code 24 and converts other values into it by their type
 * codes; raw values travel boxed through GetRawValue and SetRawValue.
 */
using System;

internal sealed class NativeIntValue: DynamicValue {
  private nint value;
  
  public NativeIntValue() : base(24) {
  }
  
  public nint Value() {
    return this.value;
  }
  
  public void Value(nint value) {
    this.value = value;
  }
  
  public override DynamicValue Copy() {
    NativeIntValue copy = new NativeIntValue();
    copy.Value(this.value);
    copy.SetValueType(this.GetValueType());
    return copy;
  }
  
  public override object GetRawValue() {
    return Value();
  }
  
  public override void SetRawValue(object rawValue) {
    // The unboxing cast only accepts a boxed native integer; any other boxed type throws
    // InvalidCastException.
    Value((IntPtr)rawValue);
  }
  
  public override DynamicValue CombineWith(DynamicValue other) {
    // The value type is replaced before the type code is checked, so it has already changed when
    // an unlisted code throws.
    this.SetValueType(other.GetValueType());
    int typeCode = other.GetTypeCode();
    switch(typeCode) {
      case 24:
        this.Value(((NativeIntValue)other).Value());
        break;
      case 21:
        this.Value((IntPtr)(int)((ByteValue2)other).GetValue());
        break;
      case 6:
        this.Value((IntPtr)(int)((ByteVariant)other).GetValue());
        break;
      case 16:
        this.Value((IntPtr)((IntVariant)other).GetValue());
        break;
      case 19:
        this.Value((IntPtr)(int)((SignedByteValue)other).GetValue());
        break;
      case 25:
        this.Value((IntPtr)(int)((UShortValue)other).GetValue());
        break;
      // The unsigned 32-bit value is widened through long, so 3,000,000,000 is not first
      // reinterpreted as a negative int.
      case 10:
        this.Value((IntPtr)(long)((UInt32Value)other).Value());
        break;
      case 26:
        this.Value((IntPtr)((LongValue)other).Value());
        break;
      case 23:
        this.Value((IntPtr)(long)((ULongValue)other).GetValue());
        break;
      case 8:
        this.Value((nint)((ObjectValue)other).Value());
        break;
      case 0:
        this.Value((IntPtr)(long)((CharValue)other).GetValue());
        break;
      case 15:
        // An enum's underlying number is taken through Convert.ToInt64.
        this.Value(new IntPtr(Convert.ToInt64(((EnumValue)other).Value())));
        break;
      case 14:
        this.Value((IntPtr)(long)((DateValue)other).GetValue());
        break;
      case 18:
        // A method operand contributes its method pointer.
        MethodOperand method = (MethodOperand)other;
        this.Value(method.GetMethodPointer());
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
    return this;
  }
}
