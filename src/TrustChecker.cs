/*
 * Decides once, in the static constructor, whether the assembly holding MethodBridge allows
 * partially trusted callers, and caches the answer for IsPartiallyTrusted. The answer is true only
 * on runtime major version 4 or later, when that assembly carries
 * AllowPartiallyTrustedCallersAttribute. It is false if an attribute from the
 * SecurityCriticalAttribute assembly, matched by a StringTable type name, has a named property
 * whose byte value is not 2. Any exception also gives false.
 */
using System;
using System.Reflection;
using System.Security;

internal static class TrustChecker
{
	static TrustChecker()
	{
		TrustChecker.partiallyTrusted = TrustChecker.ComputePartialTrust();
	}

	private static bool ComputePartialTrust()
	{
		bool result;
		try
		{
			if (Environment.Version.Major < 4)
			{
				result = false;
			}
			else
			{
				Assembly assembly = typeof(MethodBridge).Assembly;
				Assembly assembly2 = typeof(SecurityCriticalAttribute).Assembly;
				bool flag = false;
				object[] customAttributes = assembly.GetCustomAttributes(false);
				foreach (object obj in customAttributes)
				{
					if (obj is AllowPartiallyTrustedCallersAttribute)
					{
						flag = true;
					}
					else
					{
						Type type = obj.GetType();
						if (type.Assembly == assembly2 && StringTable.Get(-1748539320).Equals(type.FullName, StringComparison.Ordinal) && (byte)type.GetProperty(StringTable.Get(-1748538435)).GetValue(obj, null) != 2)
						{
							return false;
						}
					}
				}
				result = flag;
			}
		}
		catch
		{
			result = false;
		}
		return result;
	}

	public static bool IsPartiallyTrusted()
	{
		return TrustChecker.partiallyTrusted;
	}

	private static readonly bool partiallyTrusted;
}
