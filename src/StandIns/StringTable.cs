// Stand-in for the protection runtime's string table. The program's strings are hidden behind
// numeric ids and the table that holds them is not part of this build: every id yields string.Empty.
internal static class StringTable
{
    internal static string Get(int id) => string.Empty;

    internal static string aun(int id) => string.Empty;

    internal static string GetString(int id) => string.Empty;
}
