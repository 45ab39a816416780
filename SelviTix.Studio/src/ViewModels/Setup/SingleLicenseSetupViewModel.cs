/*
 * Represents one licensable device on the license setup page. It shows the device's user code,
 * serial and license text, copies the user code to the clipboard, and applies a license code the
 * user enters. The license and feature interfaces are queried from the device on each access
 * instead of being cached.
 */
using System.Threading;
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.ViewModels.Setup
{
  internal class SingleLicenseSetupViewModel : BaseViewModel
  {
    private readonly IHardware m_hardware;
    private string m_userCode;
    private string m_licenseCode;

    public SingleLicenseSetupViewModel(IHardware hardware)
    {
      m_hardware = hardware;
      // Empty when the device exposes no license interface.
      m_userCode = ProductLicense?.UserCode ?? string.Empty;

      ApplyCommand = new ManualCommand(Apply);
      CopyCommand = new ManualCommand(CopyToClipboard);
    }

    public IProductInfo ProductInfo => m_hardware.Device?.GetInterface<IProductInfo>();

    private IProductLicense ProductLicense => m_hardware.Device?.GetInterface<IProductLicense>();

    private IFeatureControl FeatureControl => m_hardware.Device?.GetInterface<IFeatureControl>();

    private void Apply()
    {
      SuiteProps.StartWaitCursor();
      // On failure the entered code is kept so the user can correct it.
      if (ProductLicense == null || !ProductLicense.SetLicense(m_licenseCode))
      {
        SuiteProps.WarningMessageBox(Resources.CannotSetLicense);
        return;
      }

      SuiteProps.InfoMessageBox(Resources.LicenseSetSuccessfully);
      LicenseCode = string.Empty;
      // After success the code is cleared, and the serial, user code and license text are read
      // again from the device.
      OnPropertyChanged(nameof(Serial));

      UserCode = ProductLicense?.UserCode ?? string.Empty;
      OnPropertyChanged(nameof(LicenseText));
    }

    private void CopyToClipboard()
    {
      // Setting the clipboard can throw while another process holds it, so it is retried up to 10
      // times, 100 ms apart (about one second). If every attempt fails, nothing is copied and no
      // error is shown.
      for (var x = 0; x < 10; x++)
        try
        {
          Clipboard.SetText(m_userCode);
          break;
        }
        catch
        {
          Thread.Sleep(100);
        }
    }

    public string UserCode
    {
      get => m_userCode;
      private set => SetProperty(value, ref m_userCode);
    }

    public string LicenseCode
    {
      get => m_licenseCode;
      set => SetProperty(value, ref m_licenseCode);
    }

    public string Serial => m_hardware.Device.LongSerial;

    public IHardware Hardware => m_hardware;

    public string LicenseText => FeatureControl?.Text;

    public ManualCommand ApplyCommand { get; }

    public ManualCommand CopyCommand { get; }
  }
}
