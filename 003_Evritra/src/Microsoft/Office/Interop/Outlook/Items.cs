using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// The Items collection of a folder, declared like the other Outlook types here; its members
	/// are those of _Items.
	/// </summary>
	[ComImport]
	[CompilerGenerated]
	[Guid("00063041-0000-0000-C000-000000000046")]
	public interface Items : _Items
	{
	}
}
