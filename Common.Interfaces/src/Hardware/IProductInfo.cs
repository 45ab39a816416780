using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware;

/// <summary>
/// Probe box interface.
/// </summary>
public interface IProductInfo {
	/// <summary>
	/// Gets device id.
	/// </summary>
	string DeviceId { get; }

	/// <summary>
	/// Gets serial number.
	/// </summary>
	string Serial { get; }

	/// <summary>
	/// Gets product code.
	/// </summary>
	uint ProductCode { get; }

	/// <summary>
	/// Gets product options;
	/// </summary>
	uint Options { get; }

	/// <summary>
	/// Gets feature flags.
	/// </summary>
	uint Features { get; }

	/// <summary>
	/// Gets OEM flags.
	/// </summary>
	uint OEM { get; }

	/// <summary>
	/// Gets licensing key.
	/// </summary>
	uint Licensing { get; }

	/// <summary>
	/// Gets licensing key as text.
	/// </summary>
	string LicensingText { get; }

	/// <summary>
	/// Returns product information as text.
	/// </summary>
	/// <param name="longFormat">Flag indicating if long format should be used.</param>
	/// <returns>Product information as text.</returns>
	string GetText(bool longFormat = false);

	/// <summary>
	/// Gets "can write" state.
	/// </summary>
	bool CanWrite { get; }

	/// <summary>
	/// Writes product info.
	/// </summary>
	/// <param name="productCode">Product code.</param>
	/// <param name="options">Product options.</param>
	/// <param name="features">Features</param>
	/// <param name="serial">Serial number.</param>
	/// <param name="license">License key.</param>
	/// <param name="oem">OEM flags.</param>
	/// <param name="flags">Optional flags.</param>
	/// <returns>true if success; otherwise false.</returns>
	bool Write(
		byte productCode,
		uint options,
		uint features,
		string serial,
		uint license = 0,
		uint oem = 0,
		string? flags = null);

	/// <summary>
	/// Brings up modify product info dialog.
	/// </summary>
	/// <returns>True is OK was selected; otherwise false.</returns>
	bool ShowModifyDialog();
}
