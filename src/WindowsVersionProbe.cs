/*
 * Works out once, in the static constructor, whether the system is Windows NT 6.0 or later. When
 * CanProbe allows, it also stores a probe result, which becomes false if probing throws.
 */
using System;

internal static partial class WindowsVersionProbe
{
   private static readonly bool isVistaOrLater;
   private static readonly bool probeResult;

   static WindowsVersionProbe()
   {
      OperatingSystem os = Environment.OSVersion;
      isVistaOrLater = os.Platform == PlatformID.Win32NT && os.Version >= new Version(6, 0);
      if (CanProbe())
      {
         try
         {
            probeResult = Probe(os);
         }
         catch
         {
            probeResult = false;
         }
      }
   }
}
