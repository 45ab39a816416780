/*
 * Declares a firmware update between two version strings, with or without UI, reporting progress
 * as state, integer and text.
 */
using System;

namespace Common.Interfaces.Hardware
{
    public interface IFirmwareUpdate
    {
        string VersionFrom { get; }
        string VersionTo { get; }
        bool IsOptional { get; }
        bool Update();
        bool HaveUI { get; }
        bool UpdateUI();
        event Action<ProgressState, int, string> Progress;
    }
}
