/*
 * Status values for AI data, explicitly numbered from 0 to 6.
 */
namespace Common.Interfaces.Enums
{
	public enum AIDataStatus
	{
		Ready = 0,
		Sending = 1,
		Sent = 2,
		Pending = 3,
		NotAvailable = 4,
		Available = 5,
		Completed = 6
	}
}
