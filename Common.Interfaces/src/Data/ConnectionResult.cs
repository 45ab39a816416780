/*
 * Result codes from the Connect methods of IDatabase, INoahHelper and IOtoAccessHelper, numbered
 * consecutively from 0 to 14.
 */
namespace Common.Interfaces.Data
{
	public enum ConnectionResult
	{
		Undefined = 0,
		Ok,
		Canceled,
		NotRegistered,
		Failed,
		NoahException = 5,
		UnknownSuccessResult = 6,
		NotFound = 7,
		InvalidCredentials = 8,
		NoUser = 9,
		NoDatabaseFile = 10,
		VersionNotSupported = 11,
		NotConnected = 12,
		NoAccess = 13,
		Error = 14
	}
}
