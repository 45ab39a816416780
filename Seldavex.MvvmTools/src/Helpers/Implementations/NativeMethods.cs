/*
 * Declares the COM interop for the shell's file open dialog: a creatable class, the IFileDialog
 * and IShellItem interfaces, option flags, a display-name form, and SHCreateItemFromParsingName
 * for turning a path into a shell item. Methods marked PreserveSig hand back the raw HRESULT for
 * the caller to check. The other methods throw a COMException when the call fails.
 */
using System;
using System.Runtime.InteropServices;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// The shell's common item dialog (COM), as FolderPickerDialog uses it. The interface methods
    /// stand in vtable order; those FolderPickerDialog does not call take no parameters here.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The flags are ORed together and passed as a uint to SetOptions.
        /// </summary>
        [Flags]
        internal enum FOS : uint
        {
            FOS_PICKFOLDERS = 0x00000020,
            FOS_FORCEFILESYSTEM = 0x00000040,
            FOS_NOVALIDATE = 0x00000100,
            FOS_DONTADDTORECENT = 0x02000000,
            FOS_NOTESTFILECREATE = 0x00010000,
        }

        /// <summary>
        /// Passed as a uint to IShellItem.GetDisplayName to choose the form of the name.
        /// </summary>
        internal enum SIGDN : uint
        {
            SIGDN_FILESYSPATH = 0x80058000,
        }

        /// <summary>
        /// A ComImport class with a Guid can be created with new, which makes the COM object.
        /// Casting it to IFileDialog queries for that interface.
        /// </summary>
        [ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        internal class FileOpenDialogRCW
        {
        }

        /// <summary>
        /// Show belongs to the interface IFileDialog derives from; COM interop needs inherited
        /// methods declared first, in order. Removing or reordering any entry shifts every later
        /// call into the wrong vtable slot.
        /// </summary>
        [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IFileDialog
        {
            /// <summary>
            /// Gives a failure HRESULT when the user cancels, instead of throwing.
            /// </summary>
            [PreserveSig] int Show(IntPtr parent);
            void SetFileTypes();
            void SetFileTypeIndex();
            void GetFileTypeIndex();
            void Advise();
            void Unadvise();
            void SetOptions(uint fos);
            void GetOptions(out uint fos);
            void SetDefaultFolder(IShellItem psi);
            void SetFolder(IShellItem psi);
            void GetFolder();
            void GetCurrentSelection();
            void SetFileName();
            void GetFileName();
            void SetTitle();
            void SetOkButtonLabel();
            void SetFileNameLabel();
            /// <summary>
            /// ppsi holds an item only when the returned HRESULT reports success.
            /// </summary>
            [PreserveSig] int GetResult(out IShellItem ppsi);
        }

        [ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellItem
        {
            /// <summary>
            /// These placeholders keep GetDisplayName in the third slot.
            /// </summary>
            void BindToHandler();
            void GetParent();
            /// <summary>
            /// The returned string is allocated by COM and must be read with Marshal.PtrToStringUni
            /// and freed with Marshal.FreeCoTaskMem.
            /// </summary>
            [PreserveSig] int GetDisplayName(uint sigdnName, out IntPtr ppszName);
        }

        /// <summary>
        /// riid must be IShellItem's IID. IntPtr.Zero for pbc means no bind context. ppv is valid
        /// only when the returned HRESULT is a success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        internal static extern int SHCreateItemFromParsingName(string pszPath, IntPtr pbc, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItem ppv);
    }
}
