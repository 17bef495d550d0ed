/*
 * Hands out one r per distinct Thresholds key, creating it on first request and returning the same
 * instance afterwards. The dictionary is created lazily, and lookup and creation run under one
 * lock, so two threads asking for an equal key get the same object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
internal sealed class SecureRandomSource
{
   private Dictionary<Thresholds, r> cache;
   private object syncRoot = new object();

   public SecureRandomSource()
   {
   }

   internal r GetOrCreate(Thresholds thresholds)
   {
      r result;
      // Rejected before the lock is taken, since Dictionary does not accept null keys.
      if (thresholds == null)
      {
         throw new ArgumentNullException();
      }

      bool lockTaken = false;
      try
      {
         Monitor.Enter(syncRoot, ref lockTaken);
         if (cache == null)
            cache = new Dictionary<Thresholds, r>();
         r entry;
         if (!cache.TryGetValue(thresholds, out entry))
         {
            entry = new r(thresholds);
            cache[thresholds] = entry;
         }
         result = entry;
      }
      finally
      {
         if (lockTaken)
            Monitor.Exit(syncRoot);
      }
      return result;
   }
}
