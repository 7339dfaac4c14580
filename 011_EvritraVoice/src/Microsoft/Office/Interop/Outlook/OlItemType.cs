/*
 * Mirrors the Outlook item-type enumeration as an embedded interop type. TypeIdentifier lets the
 * runtime treat it as equivalent to the same-named type in the Outlook library.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.Office.Interop.Outlook
{
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
        // Fields
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7,
        /// <summary>
        /// Values 8 to 10 are skipped, so each number must match the library's value and not the
        /// member's position.
        /// </summary>
        olMobileItemSMS = 11,
        olMobileItemMMS = 12,
    }
}
