using System;
internal static class ArrayComparer
{
   /// <summary>
   /// Compares contents. A null argument throws rather than returning false, and the same reference
   /// short-circuits to true.
   /// </summary>
   internal static bool AreEqual(byte[] first, byte[] second)
   {
      if (first == null || second == null)
         throw new ArgumentNullException();
      if (first == second)
         return true;
      if (first.Length != second.Length)
         return false;
      for (int index = 0; index < first.Length; ++index)
      {
         if (first[index] != second[index])
            return false;
      }
      return true;
   }
}
