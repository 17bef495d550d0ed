using System;
/// <summary>
/// Stores a single bool. Base type code 20 is the code CombineWith matches for another ByteValue.
/// </summary>
internal sealed class ByteValue : DynamicValue
{
   private bool value;

   public ByteValue()
      : base(20)
   {
   }

   public bool GetValue() => this.value;

   public void SetValue(bool value) => this.value = value;

   public override object GetRawValue() => (object) this.GetValue();

   public override void SetRawValue(object value) => this.SetValue(Convert.ToBoolean(value));

   /// <summary>
   /// The value type is taken before the switch, so it has already changed when an unlisted code
   /// throws ArgumentOutOfRangeException. Numeric sources become true when nonzero and false when
   /// zero.
   /// </summary>
   public override DynamicValue CombineWith(DynamicValue other)
   {
      this.SetValueType(other.GetValueType());
      switch (other.GetTypeCode())
      {
         case 6:
            this.SetValue(Convert.ToBoolean(((ByteVariant) other).wb()));
            break;
         case 7:
            this.SetValue(Convert.ToBoolean((ulong) ((UnsignedNativeOperand) other).GetNativeValue()));
            break;
         case 8:
            // Convert.ToBoolean on an object gives false for null and parses "True"/"False"
            // strings.
            this.SetValue(Convert.ToBoolean(((ObjectValue) other).Value()));
            break;
         case 10:
            this.SetValue(Convert.ToBoolean(((UInt32Value) other).Value()));
            break;
         case 15:
            this.SetValue(Convert.ToBoolean(((EnumValue) other).Value()));
            break;
         case 16:
            this.SetValue(Convert.ToBoolean(((IntVariant) other).GetValue()));
            break;
         case 19:
            this.SetValue(Convert.ToBoolean(((SignedByteValue) other).GetValue()));
            break;
         case 20:
            this.SetValue(((ByteValue) other).GetValue());
            break;
         case 21:
            this.SetValue(Convert.ToBoolean(((ByteValue2) other).dlt()));
            break;
         case 23:
            this.SetValue(Convert.ToBoolean(((ULongValue) other).GetValue()));
            break;
         case 24:
            this.SetValue(Convert.ToBoolean((long) ((NativeIntValue) other).Value()));
            break;
         case 25:
            this.SetValue(Convert.ToBoolean(((UShortValue) other).GetValue()));
            break;
         case 26:
            this.SetValue(Convert.ToBoolean(((LongValue) other).Value()));
            break;
         default:
            throw new ArgumentOutOfRangeException();
      }
      return this;
   }

   /// <summary>
   /// Copies both the flag and the value type.
   /// </summary>
   public override DynamicValue Copy()
   {
      ByteValue copy = new ByteValue()
      {
         value = this.value
      };
      copy.SetValueType(this.GetValueType());
      return copy;
   }
}
