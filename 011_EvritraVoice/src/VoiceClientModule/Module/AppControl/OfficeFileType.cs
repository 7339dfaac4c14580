/*
 * Names three Office document kinds. They have no explicit values, so they are 0, 1 and 2 in
 * declaration order, and reordering them changes those numbers.
 */
using System.Windows;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;

using Evritra.Voice.Common;
using Evritra.Voice.VoiceModuleClient;
using Evritra.Voice.VoiceModuleClient.Module;
using Evritra.Voice.VoiceModuleClient.Module.Meeting;
using Evritra.Voice.DataModels;

namespace Evritra.Voice.VoiceClientModule.Module.AppControl
{
    public enum OfficeFileType
    {
        MSExcel,
        MSPowerpoint,
        MSWord,
    }
}
