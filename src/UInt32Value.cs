/*
 * Holds one unsigned 32-bit value under type code 10 and converts boxed raw values and other typed
 * values into it.
 */
using System;

internal sealed class UInt32Value: DynamicValue {
  private uint value;
  
  public UInt32Value() : base(10) {
  }
  
  public uint Value() {
    return this.value;
  }
  
  public void Value(uint value) {
    this.value = value;
  }
  
  public override object GetRawValue() {
    return Value();
  }
  
  public override void SetRawValue(object rawValue) {
    // Listed numeric types use plain casts, which in the default unchecked context keep the low 32
    // bits: int -1 becomes 4294967295, long 4294967296 becomes 0, and a float or double drops its
    // fraction, so 3.9 becomes 3.
    if(rawValue is short) {
      Value((uint)((short)rawValue));
    }
    else if(rawValue is int) {
      Value((uint)((int)rawValue));
    }
    else if(rawValue is long) {
      Value((uint)((long)rawValue));
    }
    else if(rawValue is ulong) {
      Value((uint)((ulong)rawValue));
    }
    else if(rawValue is float) {
      Value((uint)((float)rawValue));
    }
    else if(rawValue is double) {
      Value((uint)((double)rawValue));
    }
    else {
      // Any other type goes through Convert.ToUInt32, which checks range and throws
      // OverflowException instead of wrapping.
      Value(Convert.ToUInt32(rawValue));
    }
  }
  
  public override DynamicValue Copy() {
    UInt32Value copy = new UInt32Value();
    copy.Value(this.value);
    copy.SetValueType(this.GetValueType());
    return copy;
  }
  
  public override DynamicValue CombineWith(DynamicValue other) {
    // The value type is replaced before the switch, so it has already changed when an unlisted
    // code throws.
    this.SetValueType(other.GetValueType());
    switch(other.GetTypeCode()) {
      // Most sources are narrowed by casts with the same wrapping as SetRawValue; byte, enum and
      // object sources go through Convert, which checks range.
      case 20:
        this.Value((uint)Convert.ToByte(((ByteValue)other).GetValue()));
        break;
      case 21:
        this.Value((uint)((ByteValue2)other).GetValue());
        break;
      case 6:
        this.Value((uint)((ByteVariant)other).GetValue());
        break;
      case 16:
        this.Value((uint)((IntVariant)other).GetValue());
        break;
      case 19:
        this.Value((uint)((SignedByteValue)other).GetValue());
        break;
      case 25:
        this.Value((uint)((UShortValue)other).GetValue());
        break;
      case 10:
        this.Value(((UInt32Value)other).Value());
        break;
      case 26:
        this.Value((uint)((LongValue)other).Value());
        break;
      case 23:
        this.Value((uint)((ULongValue)other).GetValue());
        break;
      case 15:
        this.Value(Convert.ToUInt32(((EnumValue)other).Value()));
        break;
      case 8:
        this.Value(Convert.ToUInt32(((ObjectValue)other).Value()));
        break;
      case 24:
        // A native integer is first narrowed to int, keeping its low 32 bits.
        this.Value((uint)(int)((NativeIntValue)other).Value());
        break;
      case 7:
        this.Value((uint)((UnsignedNativeOperand)other).GetNativeValue());
        break;
      case 0:
        this.Value((uint)((CharValue)other).GetValue());
        break;
      case 14:
        this.Value((uint)((DateValue)other).GetValue());
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
    return this;
  }
}
