internal sealed partial class LayerDescriptor : ProtocolLayer
{
   /// <summary>
   /// The setter only stores the reference. It does not set the header's Parent.
   /// </summary>
   private LayerHeader header;
   private string label;
   private bool isVisible;
   public LayerDescriptor()
   { }

   public LayerHeader Header
   {
      get { return header; }
      set { header = value; }
   }

   public string Label
   {
      get { return label; }
      set { label = value; }
   }

   public bool IsVisible
   {
      get { return isVisible; }
      set { isVisible = value; }
   }
   /// <summary>
   /// Every descriptor reports this fixed domain. Unlike the other properties, it cannot be set.
   /// </summary>
   public override byte Domain
   { get { return 0x04; } }
}
