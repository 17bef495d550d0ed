/*
 * A type-code-13 operand that holds a reference to another DynamicValue without copying it.
 */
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

  public override DynamicValue CombineWith(DynamicValue pkt)
  {
    SetValueType(pkt.GetValueType());

    // Any other type code throws, after the value type has already been set.
    if (pkt.GetTypeCode() != 13)
      throw new ArgumentOutOfRangeException();

    SetPayload(((ReferenceWrapper)pkt).GetPayload());
    return this;
  }

  public override DynamicValue Copy()
  {
    var ret = new ReferenceWrapper();
    // The copy shares the same payload object rather than copying it.
    ret.SetPayload(GetPayload());
    ret.SetValueType(this.GetValueType());
    return ret;
  }
}
