/*
 * Shows the shell's folder picker as a COM file-open dialog set to pick folders and owned by a
 * window handle, and on OK stores the chosen file-system path in Folder. The ShowDialog overloads
 * only resolve the owner handle. ShowVistaDialog applies InitialFolder and DefaultFolder, runs the
 * dialog and reads the result.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class FolderPickerDialog
    {
        /// <summary>
        /// Passed to SHCreateItemFromParsingName as the id of the interface to return for a folder
        /// path.
        /// </summary>
        private const String ShellItemGuid = "43826D1E-E718-42EE-BC55-A1E261C37BFE";

        public Boolean ShowDialog()
        {
            return ShowDialog(IntPtr.Zero);
        }

        public Boolean ShowDialog(IntPtr ownerHandle)
        {
            // A zero handle falls back to the application's main window when one exists; the
            // Window overload has no such fallback.
            if (ownerHandle == IntPtr.Zero)
            {
                if (Application.Current?.MainWindow != null)
                {
                    var owner = new WindowInteropHelper(Application.Current.MainWindow);
                    ownerHandle = owner.Handle;
                }
            }
            return ShowVistaDialog(ownerHandle);
        }

        public Boolean ShowDialog(Window owner)
        {
            IntPtr ownerHandle = IntPtr.Zero;
            if (owner != null)
            {
                var helper = new WindowInteropHelper(owner);
                ownerHandle = helper.Handle;
            }
            return ShowVistaDialog(ownerHandle);
        }

        public String Folder { get; set; }

        public String InitialFolder { get; set; }

        public String DefaultFolder { get; set; }

        private Boolean ShowVistaDialog(IntPtr ownerHandle)
        {
            var dialog = (NativeMethods.IFileDialog)new NativeMethods.FileOpenDialogRCW();
            dialog.GetOptions(out uint options);
            // Adds folder picking and file-system-only results to the dialog's current options,
            // and keeps the choice out of the recent list.
            options |= (uint)(NativeMethods.FOS.FOS_PICKFOLDERS | NativeMethods.FOS.FOS_FORCEFILESYSTEM | NativeMethods.FOS.FOS_NOVALIDATE | NativeMethods.FOS.FOS_NOTESTFILECREATE | NativeMethods.FOS.FOS_DONTADDTORECENT);
            dialog.SetOptions(options);

            if (this.InitialFolder != null)
            {
                Guid shellItemGuid = new Guid(ShellItemGuid);
                // A path that cannot be turned into a shell item is skipped silently, and the
                // dialog opens as if none was given.
                if (NativeMethods.SHCreateItemFromParsingName(this.InitialFolder, IntPtr.Zero, ref shellItemGuid, out NativeMethods.IShellItem directory) == 0)
                    dialog.SetFolder(directory);
            }

            if (this.DefaultFolder != null)
            {
                Guid shellItemGuid = new Guid(ShellItemGuid);
                if (NativeMethods.SHCreateItemFromParsingName(this.DefaultFolder, IntPtr.Zero, ref shellItemGuid, out NativeMethods.IShellItem directory) == 0)
                    dialog.SetDefaultFolder(directory);
            }

            // Show returns 0 only when the user confirms; a cancel or any later failure returns
            // false and leaves Folder unchanged.
            if (dialog.Show(ownerHandle) == 0)
            {
                if (dialog.GetResult(out NativeMethods.IShellItem item) == 0)
                {
                    if (item.GetDisplayName((uint)NativeMethods.SIGDN.SIGDN_FILESYSPATH, out IntPtr resultPtr) == 0)
                    {
                        if (resultPtr != IntPtr.Zero)
                        {
                            try
                            {
                                this.Folder = Marshal.PtrToStringAuto(resultPtr);
                                return true;
                            }
                            finally
                            {
                                // The shell allocates the path string, so it is freed here, even
                                // after the return above.
                                Marshal.FreeCoTaskMem(resultPtr);
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
