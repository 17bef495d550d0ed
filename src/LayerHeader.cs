internal sealed partial class LayerHeader
{
   private byte kind;
   private int length;
   /// <summary>
   /// Filled only through the Parent setter. Nothing in this class assigns it.
   /// </summary>
   private ProtocolLayer parent;
   public LayerHeader()
   { }

   /// <summary>
   /// Kind and Length are stored as given, with no range checks.
   /// </summary>
   public byte Kind
   {
      get { return kind; }
      set { kind = value; }
   }

   public int Length
   {
      get { return length; }
      set { length = value; }
   }

   public ProtocolLayer Parent
   {
      get { return parent; }
      set { parent = value; }
   }
}
