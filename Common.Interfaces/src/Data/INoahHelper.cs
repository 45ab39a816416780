/*
 * Connects by vendor id, module id, module name and device type, and creates an IDatabase. It
 * reports whether the host is installed, its version, and whether the process was launched with
 * IMC. It registers and unregisters modules and maps a ModuleId, an earside and a format to a
 * short code. It also exposes the current user's name, Guid and a data blob that can be read and
 * written, and keeps a preferred short data format for each module.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Common.Interfaces.Data
{
	public interface INoahHelper : IDisposable
	{
		short VendorId { get; set; }

		short ModuleId { get; set; }

		string ModuleName { get; set; }

		short DeviceType { get; set; }

		ConnectionResult Connect();

		void Disconnect();

		IDatabase CreateDatabase();

		Version Version { get; }

		bool IsNoahInstalled { get; }

		bool IsLauchedWithImc { get; }

		bool CreateImcServerWrapper(IModuleController moduleController);

		short ModuleIdToNoahCode(ModuleId moduleId, Earside earside, short format);

		bool RegisterModule(short manufactureId, short moduleId, string moduleName, string iconModulePath, string version, ModuleId[] supportedModules = null, bool interactive = false);

		void UnRegisterModule(short manufactureId, short moduleId);

		string GetUserName();

		Guid? GetUserGUID();

		byte[] GetUserData();

		void SetUserData(byte[] data);

		IDictionary<ModuleId, short> PreferredDataFormats { get; set; }
	}
}
