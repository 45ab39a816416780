/*
 * Drives the license setup page, which is shown only at administrator level. It holds one license
 * row for each available device that is real and supports product licensing, plus a summary of the
 * soft-license files in the company data folder. Rows and summary are rebuilt when the page's view
 * becomes visible, and the rows are dropped when it is hidden. Loading a license file copies it
 * into that folder and rescans; the user-code command generates key text and shows it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using SelviTix.Studio.Views.Setup;
using Microsoft.Win32;

namespace SelviTix.Studio.ViewModels.Setup
{
  internal class LicenseSetupViewModel : BaseSuiteSetupPageViewModel
  {
    /// <summary>
    /// Accumulator for the soft-license summary; being a struct, it is passed to Add by ref so
    /// appends reach this instance and not a copy.
    /// </summary>
    private struct JsonData
    {
      public string softLicense;
    }

    private readonly IHardwareManager m_hardwareManager;
    private readonly IList<SingleLicenseSetupViewModel> m_singleLicenseSetupViewModels = new List<SingleLicenseSetupViewModel>();
    private bool m_isActive;
    private string m_softLicesnse;

    public LicenseSetupViewModel(IHardwareManager hardwareManager)
    {
      m_hardwareManager = hardwareManager;
      m_accessLevel = AccessLevel.Administrator;
      // Visibility is decided once, from the access level current at construction.
      IsShown = AccessManager.CurrentAccessLevel >= AccessLevel;
      LoadSoftLicenseCommand = new Command(LoadSoftLicense);
      SoftLicenseUserCodeCommand = new Command(MakeSoftLicenseKey);
    }

    public IList<SingleLicenseSetupViewModel> SingleLicenseSetupViewModels => m_singleLicenseSetupViewModels;

    public bool IsEmpty => m_singleLicenseSetupViewModels.Count == 0;

    private IConfiguration Configuration => SuiteProps.Resolve<IConfiguration>();

    private void Activate(bool active)
    {
      // Repeat calls with the same state are ignored, so rows are not added twice when visibility
      // events repeat.
      if (m_isActive == active)
        return;

      m_isActive = active;
      if (active)
      {
        foreach (IHardware hardware in m_hardwareManager.AvailableDevices)
        {
          // Simulated product don't work
          if (hardware.Device == null || hardware.Device.IsSimulated)
            continue;

          // Product doesn't support licensing
          if (hardware.Device.GetInterface<IProductLicense>() == null)
            continue;

          m_singleLicenseSetupViewModels.Add(new SingleLicenseSetupViewModel(hardware));
        }
      }
      else
      {
        // Dropping the rows on deactivation means the next activation reflects the devices
        // available at that time.
        m_singleLicenseSetupViewModels.Clear();
      }

      if (active)
        UpdateSoftLicense();

      OnPropertyChanged(nameof(IsEmpty));
    }

    public string SoftLicense
    {
      get => m_softLicesnse;
      set => SetProperty(value, ref m_softLicesnse);
    }

    private void UpdateSoftLicense()
    {
      // Scanning runs off the UI thread; SoftLicense is set only once, after every file has been
      // checked.
      Task.Run(() =>
      {
        JsonData jsonData;
        jsonData.softLicense = string.Empty;

        foreach (string licsensePath in Directory.EnumerateFiles(Configuration.CompanyDataPath, "*.lic"))
        {
          // A failed check is listed only when it returns both a remaining-time value and values,
          // with every key marked expired; other failures are skipped.
          if (!LicenseKey.CheckLicense(null, licsensePath, out Dictionary<string, object> values, out var left))
          {
            if (!left.HasValue || values == null)
              continue;

            var adds = string.Join(",", values.Select(d => d.Key + ":" + Resources.Expired).ToArray());
            Add(adds, ref jsonData);
          }
          else
          {
            string adds = string.Join(",", values.Select(d => string.Format("{0}:{1}", d.Key, d.Value)).ToArray());
            // Days are rounded to the nearest whole day: 9.6 days gives (int)10.1 = 10, and 9.4
            // gives 9.
            if (!string.IsNullOrEmpty(adds) && left != null)
              adds += string.Format(" ({0}: {1})", Resources.DaysLeft, (int) (left.Value.TotalDays + 0.5));

            Add(adds, ref jsonData);
          }
        }

        SoftLicense = jsonData.softLicense;
      });
    }

    private void LoadSoftLicense()
    {
      OpenFileDialog openFile = new OpenFileDialog();
      openFile.Filter = "*.lic|*.lic";
      openFile.CheckFileExists = true;
      if (!openFile.ShowDialog().GetValueOrDefault())
        return;

      try
      {
        var configuration = SuiteProps.Resolve<IConfiguration>();
        // The file keeps its own name in the company data folder and overwrites any file already
        // there with that name.
        var filePath = Path.Combine(configuration.CompanyDataPath, Path.GetFileName(openFile.FileName));
        try
        {
          // Clearing read-only first lets the overwriting copy succeed; errors here are ignored
          // and left for File.Copy to report.
          if (File.Exists(filePath))
          {
            FileHelper.AllowFileAccess(filePath, true);
            File.SetAttributes(filePath, File.GetAttributes(filePath) & ~FileAttributes.ReadOnly);
          }
        }
        catch
        {
        }

        File.Copy(openFile.FileName, filePath, true);

        try
        {
          FileHelper.AllowFileAccess(filePath, true);
          // Hiding the copied file is best effort; errors are swallowed.
          File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.Hidden);
        }
        catch
        {
        }

        // LicenseKey is reset before the rescan, so the check starts from its reset state.
        LicenseKey.Reset();
        UpdateSoftLicense();
      }
      catch (Exception e)
      {
        // A copy failure is reported with the exception message instead of being thrown.
        SuiteProps.WarningMessageBox(e.Message);
      }
    }

    private void MakeSoftLicenseKey()
    {
      SuiteProps.StartWaitCursor();
      var result = JsonTools.SaveText(LicenseKey.CreateKeys());
      // Falls back to a message box when the text cannot be shown in the editor.
      if (!NotepadHelper.Show(result))
        SuiteProps.InfoMessageBox(result);
    }

    public ICommand LoadSoftLicenseCommand { get; }

    public ICommand SoftLicenseUserCodeCommand { get; }

    protected override FrameworkElement GenerateView()
    {
      Activate(true);

      var view = new LicenseSetupView(this);

      // Ties the device list to visibility: hiding the view clears the rows, and showing it
      // rebuilds them and rescans the licenses.
      view.IsVisibleChanged += (s, e) => { Activate(view.IsVisible); };

      return view;
    }

    public override string AccessLevelName => "SuiteLicensing";

    public override string ToString() => "License";

    private static void Add(string adds, ref JsonData jsonData)
    {
      // Text already contained in the summary is skipped, and entries are separated by a comma and
      // space, e.g. A:1 then B:2 gives A:1, B:2.
      if (!jsonData.softLicense.Contains(adds))
      {
        if (!string.IsNullOrEmpty(jsonData.softLicense))
          jsonData.softLicense += ", ";

        jsonData.softLicense += adds;
      }
    }
  }
}
