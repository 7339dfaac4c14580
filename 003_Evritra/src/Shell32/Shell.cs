/*
 * Declares a managed view of the Windows Shell Folder object, bound by its Guid, for reading a
 * folder's title, finding an item by name and reading item detail columns.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using VARIANT = System.Object;

namespace Shell32
{
	[ComImport]
	[Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
	[ComVisible(false)]
	[CompilerGenerated]
	[DefaultMember("Title")]
	public interface Folder
	{
		string Title
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(1610743813)]
		FolderItem ParseName([In][MarshalAs(UnmanagedType.BStr)] string bName);

		/// <summary>
		/// vItem crosses as a VARIANT, and iColumn picks the detail column by index.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(1610743817)]
		string GetDetailsOf([In][MarshalAs(UnmanagedType.Struct)] VARIANT vItem, [In] int iColumn);
	}

}
