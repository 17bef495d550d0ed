/*
 * Attribute with no members or arguments, itself tagged with Marker.
 */
using System;

[Marker]
internal sealed class ProtocolMarkerAttribute : Attribute
{
  public ProtocolMarkerAttribute()
  {
  }
}
