using System;
using Evritra.Voice.VoiceClientModule.Module.AppControl;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Native calls shared by the action engine and VoiceHelper.
    /// </summary>
    public static class Native
    {
        /// <summary>
        /// Activates the Store app with the given app user model id (PackageFamily!AppId) and
        /// launch arguments through the system activation manager. Returns the process id, or 0
        /// when activation fails; the failure is logged, not thrown.
        /// </summary>
        public static int LaunchWinRTApp_ModelId(string appUserModelId, string arguments)
        {
            uint processId = 0;
            try
            {
                Logger.Instance.Info(nameof(Native), nameof(LaunchWinRTApp_ModelId), "appUserModelId={0}, arguments={1}", appUserModelId, arguments);
                IApplicationActivationManager manager = new ApplicationActivationManager();
                manager.ActivateApplication(appUserModelId, arguments, ActivateOptions.None, out processId);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(Native), nameof(LaunchWinRTApp_ModelId), "Exception={0}", ex.Message);
            }
            return (int)processId;
        }
    }
}
