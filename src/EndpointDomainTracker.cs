using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;

public sealed class EndpointDomainTracker : IDisposable
{
  private ConcurrentDictionary<IPEndPoint, ConcurrentDictionary<string, int>> hitsByEndPoint;

  internal EndpointDomainTracker()
  {
    hitsByEndPoint = new ConcurrentDictionary<IPEndPoint, ConcurrentDictionary<string, int>>();
  }

  internal void Record(IPEndPoint e)
  {
    // The empty string counts hits on an endpoint when no URI is known.
    Record(e, string.Empty);
  }

  internal void Record(IPEndPoint e, string uri)
  {
    ConcurrentDictionary<string, int> urls = hitsByEndPoint.GetOrAdd(e, a => new ConcurrentDictionary<string, int>());
    // A new URI starts at 1 and every later hit adds one; both dictionaries tolerate concurrent
    // callers.
    urls.AddOrUpdate(uri, 1, (key, value) => value + 1);
  }

  internal List<string> GetDomains(IPEndPoint s)
  {
    var result = new List<string>();

    var dominantUris = new List<string>();

    if (hitsByEndPoint.ContainsKey(s))
    {
      ConcurrentDictionary<string, int> urls = hitsByEndPoint[s];
      int requests = 0;
      foreach (int count in urls.Values)
      {
        requests += count;
      }
      foreach (KeyValuePair<string, int> h in urls)
      {
        // Example: with 10 requests in all, a URI needs at least 9 hits to pass both the over-5
        // and over-80% tests.
        if (h.Value > 5 && h.Value > 0.8 * requests) // more than 5 requests and more than 80% of the requests
        {
          foreach (var x in ConfigLoader.GetPrefixes(h.Key))
          {
            if (!string.IsNullOrEmpty(x))
            {
              dominantUris.Add(x);
            }
          }
        }
        else
        {
          foreach (var x in ConfigLoader.GetPrefixes(h.Key))
          {
            if (!string.IsNullOrEmpty(x))
            {
              result.Add(x);
            }
          }
        }
      }
      // Dominant URIs go first and the rest follow; with no dominant URI the rest alone are
      // returned.
      if (dominantUris.Count > 0)
      {
        dominantUris.AddRange(result);
      }
      else
      {
        dominantUris = result;
      }
    }
    return dominantUris;
  }

  public void Dispose()
  {
    hitsByEndPoint.Clear();
  }
}
