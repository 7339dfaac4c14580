using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
	/// <summary>
	/// The Shell object (Shell.Application), declared through type equivalence like Folder;
	/// "new Shell()" creates the COM class, and only NameSpace is called, bound by its DispId.
	/// </summary>
	[ComImport]
	[Guid("D8F015C0-C278-11CE-A49E-444553540000")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[CoClass(typeof(ShellClass))]
	[TypeIdentifier]
	[CompilerGenerated]
	public interface Shell
	{
		[DispId(1610743810)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Folder NameSpace([In][MarshalAs(UnmanagedType.Struct)] object vDir);
	}

	/// <summary>
	/// The Shell.Application COM class.
	/// </summary>
	[ComImport]
	[Guid("13709620-C279-11CE-A49E-444553540000")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ShellClass
	{
	}
}
