using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// The Shell32 ShellLinkObject (IShellLinkDual) declared through type equivalence, like Folder
    /// and FolderItem; only the shortcut's target is read.
    /// </summary>
    [TypeIdentifier("00020930-0000-0000-c000-000000000046", "Shell32.ShellLinkObject")]
    [Guid("88A05C00-F000-11CE-8350-444553540000")]
    [CompilerGenerated]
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
