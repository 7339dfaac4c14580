/*
 * Gives Outlook item kinds their integer COM values; the TypeIdentifier attribute lets this type
 * stand in for Outlook's own OlItemType.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    [CompilerGenerated]
    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7,
        /// <summary>
        /// Values jump from 7 to 11, so each value is spelled out and member order does not set it.
        /// </summary>
        olMobileItemSMS = 11,
        olMobileItemMMS = 12
    }
}
