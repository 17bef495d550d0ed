/*
 * Hands out lazily created shared objects. OpenStore wraps one process-wide FieldRegistry in a new
 * MethodBridge on every call, holding a lock on the type while it does so. GetResourceStream opens
 * an embedded manifest resource through a decrypting wrapper built from resourceKey and the name
 * from GetResourceName.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

internal static class ResourceLoader
{
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static MethodBridge OpenStore()
	{
		if (ResourceLoader.registry == null)
		{
			ResourceLoader.registry = new FieldRegistry();
		}
		return new MethodBridge(ResourceLoader.registry);
	}

	public static string GetResourceName()
	{
		return StringTable.Get(-1748539250);
	}

	public static Stream GetResourceStream()
	{
		if (ResourceLoader.resourceStream == null)
		{
			ResourceLoader.resourceStream = DecryptingStreamFactory.WrapWithDecryptor(typeof(ResourceLoader).Assembly.GetManifestResourceStream("b6eb1724d50148ba88e38835da5a2d12"), ResourceLoader.resourceKey, ResourceLoader.GetResourceName());
		}
		return ResourceLoader.resourceStream;
	}

	private static readonly byte[] resourceKey = Encoding.ASCII.GetBytes("RESOURCE_KEY_PLACEHOLDER");

	private static FieldRegistry registry;

	/// <summary>
	/// Thread-static, so each thread creates its own wrapped stream on its first call and keeps
	/// reusing it.
	/// </summary>
	[ThreadStatic]
	private static Stream resourceStream;
}
