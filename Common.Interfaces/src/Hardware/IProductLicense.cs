using System;
namespace Common.Interfaces.Hardware;

/// <summary>
/// Product licensing interface.
/// </summary>
public interface IProductLicense: IDisposable {
	/// <summary>
	/// Gets product user code.
	/// </summary>
	string UserCode { get; }

	/// <summary>
	/// Setup product with licenses.
	/// </summary>
	/// <param name="license">License.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool SetLicense(string license);
}
