/// <summary>
/// Holds three static wrappers that pass their arguments as an object array to abe on the store
/// from ResourceLoader.OpenStore, with the resource stream and one table string, and cast the
/// result to string or uint; InvokeWithData also passes a byte array.
/// </summary>
internal sealed class InvokeHelper
{
	public InvokeHelper()
	{
	}

	public static string FormatValue(uint @as)
	{
		object[] by = new object[1] { @as };
		return (string)ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), StringTable.aun(-1748550924), by);
	}

	public static uint ParseValue(uint @as)
	{
		object[] by = new object[1] { @as };
		return (uint)ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), StringTable.aun(-1748550924), by);
	}

	private static uint InvokeWithData(uint @as, byte[] by)
	{
		object[] @do = new object[2] { @as, by };
		return (uint)ResourceLoader.OpenStore().abe(ResourceLoader.GetResourceStream(), StringTable.aun(-1748550924), @do);
	}
}
