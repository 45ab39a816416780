/*
 * Holds what one firmware update needs: the configuration, a raw pointer to the device mode
 * switch, the start and target versions turned into decimal strings, and the firmware file path.
 * The DoProgress helpers raise Progress with no message, one passing a percent and one passing
 * zero.
 */
namespace Hardware.SoldaVo;

using System;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;

public unsafe partial class FirmwareUpdate : IFirmwareUpdate
{
	private unsafe CModeSwitch* m_modeSwitch;

	private IConfiguration m_configuration;

	private string m_filePath;

	public virtual event Action<ProgressState, int, string>? Progress;

	public virtual string? VersionFrom { get; set; }

	public virtual string? VersionTo { get; set; }

	public unsafe FirmwareUpdate(IConfiguration configuration, CModeSwitch* modeSwitch, int versionFrom, int versinoTo, string? fwPath)
	{
		this.m_configuration = configuration;
		this.m_modeSwitch = modeSwitch;
		this.VersionFrom = versionFrom.ToString();
		this.VersionTo = versinoTo.ToString();
		this.m_filePath = fwPath;
	}

	private void DoProgress(ProgressState state, int percent)
	{
		this.raise_Progress(state, percent, null);
	}

	private void DoProgress(ProgressState state)
	{
		this.raise_Progress(state, 0, null);
	}
}
