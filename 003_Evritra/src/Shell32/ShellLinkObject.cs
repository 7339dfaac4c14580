using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// The Shell32 ShellLinkObject (IShellLinkDual) declared through type equivalence, like Folder
    /// and FolderItem; only the shortcut's target is read.
    /// </summary>
    [Guid("88A05C00-F000-11CE-8350-444553540000")]
    [ComImport]
    public interface ShellLinkObject
    {
        [DispId(1610743820)]
        FolderItem Target
        {
            [DispId(1610743820)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
