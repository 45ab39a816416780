/*
 * Edits a string property holding a file or folder path, with a browse command that opens a picker
 * and writes the chosen path into Value.
 */
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows.Input;

namespace Common.SettingsUi.ViewModels
{
    public class FilePathSettingViewModel : BaseSettingViewModel
    {
        private readonly string m_fileMask;
        private readonly bool m_isFolder;

        public FilePathSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers = null) 
            : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            if (propertyInfo.PropertyType != typeof(string) && propertyInfo.PropertyType != typeof(string))
                throw new ArgumentException("FilePathSettingViewModel: propertyType must be string");

            if (m_propertyInfo.IsDefined(typeof(ViewAttribute), true))
            {
                var attr = m_propertyInfo.GetCustomAttribute<ViewAttribute>(true);

                if (attr.Parameters != null)
                {
                    // Parameters are read by type in order: a string sets the open-file filter and
                    // a bool chooses a folder picker, so a later one of either type overrides an
                    // earlier one.
                    foreach (var pm in attr.Parameters)
                    {
                        if (pm is string)
                            m_fileMask = (string)pm;
                        else if (pm is bool)
                            m_isFolder = (bool)pm;
                    }
                }
            }

            BrowseCommand = new Command(Browse);
        }

        public ICommand BrowseCommand { get; }

        private void Browse()
        {
            // In both branches Value is written only when the dialog is confirmed; cancelling
            // leaves the setting unchanged.
            if (m_isFolder)
            {
                var folderPicker = new FolderPickerDialog();
                if (folderPicker.ShowDialog())
                    this.Value = folderPicker.Folder;
            }
            else
            {
                var dlg = new OpenFileDialog
                {
                    Filter = m_fileMask,
                    CheckFileExists = true,
                    RestoreDirectory = true
                };

                if (dlg.ShowDialog() == true)
                {
                    this.Value = dlg.FileName;
                }
            }
        }
    }
}
