using System;

/// <summary>
/// Reference wrapper for generic structs.
/// In .NET, it is impossible to pass existing generic structs as a ref parameter,
/// so wrapping in a reference object is used as a workaround.
/// </summary>
/// <typeparam name="T">Type of wrapped struct</typeparam>
public class StructRef<T>
	where T : struct
{
	/// <summary>
	/// Activator.CreateInstance&lt;T&gt;() on a struct gives its default value, all fields zero.
	/// </summary>
	public StructRef()
	{
		m_value = Activator.CreateInstance<T>();
	}

	public StructRef(T value)
	{
		m_value = value;
	}

	/// <summary>
	/// The struct is copied into the field, so later changes to the caller's variable are not seen
	/// here.
	/// </summary>
	public StructRef(ref T value)
	{
		m_value = value;
	}

	private T m_value;
	/// <summary>
	/// Returns a reference to the stored field, so callers can change the wrapped struct in place
	/// rather than a copy.
	/// </summary>
	public ref T Value => ref m_value;

	public override string ToString()
	{
		return m_value.ToString();
	}

	/// <summary>
	/// Converts the object to its underlying value
	/// </summary>
	public static implicit operator T(StructRef<T> wrapper)
	{
		return wrapper.Value;
	}

	/// <summary>
	/// Wraps the value into a new object
	/// </summary>
	public static explicit operator StructRef<T>(T value)
	{
		return new StructRef<T>(value);
	}
}
