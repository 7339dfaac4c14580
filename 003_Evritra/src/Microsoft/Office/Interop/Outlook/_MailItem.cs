/*
 * Declares the part of Outlook's mail-item COM interface this program calls: it reads and writes
 * the Body, Subject, CC and To strings, and shows the item. Each accessor is reached through its
 * dispatch ID, and strings cross the boundary as BSTRs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The TypeIdentifier and the Guid together let the runtime treat this interface as Outlook's
    /// own, so a mail item Outlook returns can be cast to it.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook._MailItem")]
    [CompilerGenerated]
    [Guid("00063034-0000-0000-C000-000000000046")]
    [ComImport]
    public interface _MailItem
    {
        /// <summary>
        /// Getter and setter repeat the property's DispId, so both accessors reach the same COM
        /// member.
        /// </summary>
        [DispId(37120)]
        string Body
        {
            [DispId(37120)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(37120)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(55)]
        string Subject
        {
            [DispId(55)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(55)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Modal is optional, so callers may omit it; C# then passes Type.Missing.
        /// UnmanagedType.Struct sends the value as a VARIANT.
        /// </summary>
        [DispId(61606)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Display([In][Optional][MarshalAs(UnmanagedType.Struct)] object Modal);

        [DispId(3587)]
        string CC
        {
            [DispId(3587)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(3587)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(3588)]
        string To
        {
            [DispId(3588)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(3588)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
