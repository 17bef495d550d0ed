using SharedUtils;

/// <summary>
/// A mutable int that can be passed by reference.
/// </summary>
sealed class CounterState
{
	int value;
	public CounterState() : base()
	{
	}

	public int GetValue() { return value; }
	public void SetValue(int newValue) { value = newValue; }
}
