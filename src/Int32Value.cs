/*
 * Holds one int under type code 17; CombineWith accepts the content only from another value of
 * that same code, and Copy makes a new instance carrying both the number and the value type.
 */
using System;

internal sealed class Int32Value: AbstractOperand {
  private int value;
  
  public Int32Value() : base(17) {
  }
  
  public int Value() {
    return this.value;
  }
  
  public void Value(int value) {
    this.value = value;
  }
  
  public override DynamicValue CombineWith(DynamicValue other) {
    this.SetValueType(other.GetValueType());
    if(other.GetTypeCode() == 17) {
      this.Value(((Int32Value)other).Value());
    } else {
      throw new ArgumentOutOfRangeException();
    }
    return this;
  }
  
  public override DynamicValue Copy() {
    Int32Value copy = new Int32Value();
    copy.Value(this.value);
    copy.SetValueType(this.GetValueType());
    return copy;
  }
}
