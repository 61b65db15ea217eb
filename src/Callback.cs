/// <summary>
/// A listener with no arguments, for Messenger and for KeyboardUtil's cancel callback.
/// </summary>
public delegate void Callback();

namespace _MessengerCallbacks
{
	/// <summary>
	/// Listeners of Messenger&lt;T&gt;, Messenger&lt;T, U&gt; and Messenger&lt;T, U, V&gt;.
	/// </summary>
	public delegate void Callback<T>(T arg1);
	public delegate void Callback<T, U>(T arg1, U arg2);
	public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);
}
