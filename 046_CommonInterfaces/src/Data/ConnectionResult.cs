namespace Common.Interfaces.Data
{
	/// <summary>
	/// Result of Connect; Canceled and NotRegistered are kept apart from Failed.
	/// </summary>
	public enum ConnectionResult
	{
		Undefined = 0,
		Ok,
		Canceled,
		NotRegistered,
		Failed
	}
}
