using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
	// Out of the build: Evritra.Voice.Common holds the fuller FolderItem (DESIGN.md: Shell32 is the Folder of Shell.cs with that FolderItem).
	[ComImport]
	[DefaultMember("Name")]
	[Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
	[CompilerGenerated]
	[TypeIdentifier]
	[ComVisible(false)]
	public interface FolderItem
	{
		/// <summary>
		/// This is the default member; setting Name renames the item itself.
		/// </summary>
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			set;
		}
	}
}
