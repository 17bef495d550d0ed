/*
 * Resolves a type name once, in the static constructor, and caches whether it was found; any
 * exception during the lookup counts as not present.
 */
using System;
internal static class RuntimeTypeCheck
{
   private static readonly bool typePresent;

   static RuntimeTypeCheck()
   {
      try
      {
         RuntimeTypeCheck.typePresent = Type.GetType(StringTable.aun(-1748539267)) != null;
      }
      catch
      {
         RuntimeTypeCheck.typePresent = false;
      }
   }

   public static bool IsTypePresent() => RuntimeTypeCheck.typePresent;
}
