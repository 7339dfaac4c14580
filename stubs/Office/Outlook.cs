// Stand-in for Microsoft.Office.Interop.Outlook, the COM interop of Outlook: only the members the
// code calls that the project's own declarations (003 Outlook.cs: OlItemType, OlMeetingStatus,
// _AppointmentItem, Recipients, ...) don't hold. No Outlook is installed here, so starting the
// application fails with "class not registered", as on a machine without Office; items are only
// ever made by a running application.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public Application()
        {
            throw new COMException("Outlook is not installed: class not registered", REGDB_E_CLASSNOTREG);
        }

        public string DefaultProfileName { get; }
        public NameSpace GetNamespace(string Type) => null;
        public object CreateItem(OlItemType ItemType) => null;
    }

    public interface NameSpace
    {
    }

    /// <summary>
    /// The appointment item an application creates; its members are those of _AppointmentItem.
    /// </summary>
    public interface AppointmentItem : _AppointmentItem
    {
    }
}
