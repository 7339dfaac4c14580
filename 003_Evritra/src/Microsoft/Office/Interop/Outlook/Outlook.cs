/*
 * Gives managed code typed access to Outlook's object model for calendar work. A folder's Items
 * collection can be sorted, expanded with recurrences and filtered with Restrict, and each
 * appointment item exposes its times, status fields, Recipients and UserProperties. Each interface
 * is bound to its Outlook COM type through ComImport and its Guid. Strings and object parameters
 * cross the boundary as BSTR and VARIANT, as their MarshalAs attributes say. The enums mirror
 * Outlook's integer codes, so their values must not shift.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using VARIANT = System.Object;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// TypeIdentifier lets this locally declared enum count as equivalent to Outlook's own type of
	/// the given name; values run from olFree 0 through olWorkingElsewhere 4.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlBusyStatus")]
	public enum OlBusyStatus
	{
		olFree,
		olTentative,
		olBusy,
		olOutOfOffice,
		olWorkingElsewhere
	}

	/// <summary>
	/// Values run olImportanceLow 0, olImportanceNormal 1, olImportanceHigh 2; the Importance
	/// property on _AppointmentItem uses this type.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlImportance")]
	public enum OlImportance
	{
		olImportanceLow,
		olImportanceNormal,
		olImportanceHigh
	}

	/// <summary>
	/// Values are implicit from 0, so olMailItem is 0 and olDistributionListItem is 7; inserting or
	/// reordering members would change the codes exchanged with Outlook.
	/// </summary>
	public enum OlItemType
	{
		olMailItem,
		olAppointmentItem,
		olContactItem,
		olTaskItem,
		olJournalItem,
		olNoteItem,
		olPostItem,
		olDistributionListItem,
		/// <summary>
		/// The explicit 11 leaves 8 to 10 unnamed, and olMobileItemMMS follows as 12.
		/// </summary>
		olMobileItemSMS = 11,
		olMobileItemMMS
	}

	/// <summary>
	/// Exposes only the folder's Items collection, returned as a COM interface pointer.
	/// </summary>
	[ComImport]
	[ComVisible(false)]
	[Guid("00063006-0000-0000-C000-000000000046")]
	[CompilerGenerated]
	public interface MAPIFolder
	{
		[DispId(12544)]
		Items Items
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(12544)]
			get;
		}
	}

	/// <summary>
	/// Codes are explicit and not contiguous: olNonMeeting 0, olMeeting 1, olMeetingReceived 3,
	/// olMeetingCanceled 5, olMeetingReceivedAndCanceled 7. A value of 2, 4 or 6 from Outlook would
	/// cast to an unnamed member.
	/// </summary>
	public enum OlMeetingStatus
	{
		olNonMeeting,
		olMeeting,
		olMeetingReceived = 3,
		olMeetingCanceled = 5,
		olMeetingReceivedAndCanceled = 7
	}

	/// <summary>
	/// Values run olNetMeeting 0, olNetShow 1, olExchangeConferencing 2.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlNetMeetingType")]
	public enum OlNetMeetingType
	{
		olNetMeeting,
		olNetShow,
		olExchangeConferencing
	}

	[ComImport]
	[Guid("00063045-0000-0000-C000-000000000046")]
	[CompilerGenerated]
	public interface Recipient
	{
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(12289)]
			get;
		}

		/// <summary>
		/// A plain int rather than an enum, so callers pass Outlook's numeric recipient-type code
		/// directly.
		/// </summary>
		int Type
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3093)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(3093)]
			set;
		}
	}

	[ComImport]
	[Guid("0006303B-0000-0000-C000-000000000046")]
	[DefaultMember("Item")]
	[ComVisible(false)]
	[CompilerGenerated]
	public interface Recipients : IEnumerable
	{
		/// <summary>
		/// Returns the new Recipient, whose Type can then be set.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(111)]
		Recipient Add([In][MarshalAs(UnmanagedType.BStr)] string Name);

		/// <summary>
		/// Returns true only when every recipient in the collection resolves, so call it after the
		/// last Add.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(126)]
		bool ResolveAll();
	}

	[ComImport]
	[DefaultMember("Item")]
	[CompilerGenerated]
	[Guid("0006303D-0000-0000-C000-000000000046")]
	[ComVisible(false)]
	public interface UserProperties : IEnumerable
	{
		/// <summary>
		/// Custom is optional and may be omitted. Outlook returns null when no property of that
		/// name exists, so check the result before reading Value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(103)]
		UserProperty Find([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Custom);
	}

	[ComImport]
	[Guid("00063042-0000-0000-C000-000000000046")]
	[CompilerGenerated]
	[DefaultMember("Value")]
	[ComVisible(false)]
	public interface UserProperty
	{
		/// <summary>
		/// DispId 0 makes Value the default member, matching the DefaultMember attribute on the
		/// interface.
		/// </summary>
		[DispId(0)]
		object Value
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[DispId(0)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			[DispId(0)]
			set;
		}
	}

	[ComImport]
	[Guid("00063033-0000-0000-C000-000000000046")]
	[CompilerGenerated]
	[ComVisible(false)]
	public interface _AppointmentItem
	{
		string Body
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(37120)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(37120)]
			set;
		}

		OlImportance Importance
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(23)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(23)]
			set;
		}

		string Subject
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(55)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(55)]
			set;
		}

		UserProperties UserProperties
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(63510)]
			get;
		}

		/// <summary>
		/// Modal is optional and passed as a VARIANT, so callers may omit it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61606)]
		void Display([In][Optional][MarshalAs(UnmanagedType.Struct)] object Modal);

		/// <summary>
		/// Changes made through the setters are written to the store by this call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61512)]
		void Save();

		bool AllDayEvent
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(33301)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(33301)]
			set;
		}

		OlBusyStatus BusyStatus
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(33285)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(33285)]
			set;
		}

		DateTime End
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(33294)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(33294)]
			set;
		}

		string Location
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(33288)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(33288)]
			set;
		}

		OlMeetingStatus MeetingStatus
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(33303)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(33303)]
			set;
		}

		OlNetMeetingType NetMeetingType
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(33345)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(33345)]
			set;
		}

		/// <summary>
		/// Has only a getter, so the organizer cannot be set through this interface.
		/// </summary>
		string Organizer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(66)]
			get;
		}

		Recipients Recipients
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(63508)]
			get;
		}

		/// <summary>
		/// Minutes before Start at which the reminder fires, for example 15 with Start at 10:00
		/// gives 09:45. It matters only while ReminderSet is true.
		/// </summary>
		int ReminderMinutesBeforeStart
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(34049)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(34049)]
			set;
		}

		bool ReminderSet
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(34051)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(34051)]
			set;
		}

		string RequiredAttendees
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(3588)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(3588)]
			set;
		}

		DateTime Start
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(33293)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(33293)]
			set;
		}

		string ConversationID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(64629)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	/// <summary>
	/// Count gives the number of items, and Sort orders them by a property name. Restrict returns a
	/// new filtered collection and leaves this one unchanged.
	/// </summary>
	[ComImport]
	[CompilerGenerated]
	[ComVisible(false)]
	[DefaultMember("Item")]
	[Guid("00063041-0000-0000-C000-000000000046")]
	public interface _Items : IEnumerable
	{
		int Count
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(80)]
			get;
		}

		/// <summary>
		/// Outlook applies recurrence expansion when the collection has been sorted by Start first.
		/// While it is on, Count is not a reliable total, so iterate instead.
		/// </summary>
		bool IncludeRecurrences
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(206)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[DispId(206)]
			set;
		}

		/// <summary>
		/// Filter is an Outlook restriction string, such as one comparing [Start] and [End] with
		/// date-time text; the returned Items holds only matching entries.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(100)]
		Items Restrict([In][MarshalAs(UnmanagedType.BStr)] string Filter);

		/// <summary>
		/// Property names the sort key, for example "[Start]". Descending is optional, and when it
		/// is omitted the sort is ascending.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(97)]
		void Sort([In][MarshalAs(UnmanagedType.BStr)] string Property, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Descending);
	}
}
