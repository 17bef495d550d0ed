using System;

internal sealed class ReferenceWrapper : AbstractOperand
{
  private DynamicValue _payload;

  #region Constructors

  public ReferenceWrapper() : base(13)
  {
  }

  #endregion Constructors

  public DynamicValue GetPayload()
  {
    return this._payload;
  }

  public void SetPayload(DynamicValue value)
  {
    this._payload = value;
  }

  public override DynamicValue CombineWith(DynamicValue other)
  {
    // The value type is copied before the type check, so a mismatched operand still changes this
    // object's value type before the exception is thrown.
    SetValueType(other.GetValueType());

    if (other.GetTypeCode() != 13)
      throw new ArgumentOutOfRangeException();

    // The payload reference is shared and not cloned.
    SetPayload(((ReferenceWrapper)other).GetPayload());
    return this;
  }

  public override DynamicValue Copy()
  {
    var ret = new ReferenceWrapper();
    ret.SetPayload(GetPayload());
    ret.SetValueType(this.GetValueType());
    return ret;
  }
}
