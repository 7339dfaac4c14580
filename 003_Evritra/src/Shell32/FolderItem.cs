/*
 * Declares the COM members of a Shell folder entry that this program reads: name, path, link
 * object, folder flag and type string. Only Name has a setter, and Name is also the default
 * member.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [DefaultMember("Name")]
    [CompilerGenerated]
    [ComImport]
    public interface FolderItem
    {
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1610743812)]
        string Path
        {
            [DispId(1610743812)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Despite its method-like name, GetLink is a read-only property. It returns a late-bound
        /// IDispatch object typed as object, so callers must cast it or use dynamic.
        /// </summary>
        [DispId(1610743813)]
        object GetLink
        {
            [DispId(1610743813)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(1610743816)]
        bool IsFolder
        {
            [DispId(1610743816)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Type is a read-only BSTR string, unrelated to System.Type.
        /// </summary>
        [DispId(1610743822)]
        string Type
        {
            [DispId(1610743822)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
