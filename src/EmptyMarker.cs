/// <summary>
/// Empty sealed class with no members, state or behaviour of its own.
/// </summary>
internal sealed class EmptyMarker { }
