/*
 * Internal demo selection for the view models; Stop is a no-playback state that ACTDemoMode lacks.
 */
using ZALNERO.Common.AudiometerCore.ACT;
using Modules.AudModule.ACT.Models;
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudModule.ACT.ViewModels
{
    internal enum DemoMode
    {
        Stop,
        Noise,
        Signal,
        Combined
    }
}
