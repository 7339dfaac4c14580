/*
 * Connects a native service host, ServiceAgent.dll, to the managed voice controller. Install,
 * Uninstall and Run forward to exported functions. Run hands the native side a callback, and each
 * control code it sends comes back through the static handler. The handler routes the code to the
 * instance kept in a static field, which the constructor sets, so a wrapper must be built before
 * Run. Start prepares the log folder, the first-run flag, logging and the version value before it
 * initializes the controller.
 */
using Evritra.Voice.AssistantService;
using Evritra.Voice.Common;
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Evritra.Voice.VoiceAssistantService
{
    class ServiceWrapper
    {
        /// <summary>
        /// The last constructed wrapper. The callback is static and gets no instance argument, so
        /// it reaches the wrapper only through this field.
        /// </summary>
        private static ServiceWrapper _service;

        [DllImport("ServiceAgent.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern bool InstallService();

        [DllImport("ServiceAgent.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern bool UninstallService();

        /// <summary>
        /// Cdecl signature that the native agent uses to call back; msg arrives as a wide string
        /// and is passed on as the start parameter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ServiceCtrlCallback(
                                  uint dwCtrl,
                                  uint eventType,
                                  [MarshalAs(UnmanagedType.LPWStr)] string msg);

        [DllImport("ServiceAgent.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern bool RunService(ServiceCtrlCallback callback);


        public ServiceWrapper()
        {
            _service = this;
        }

        public bool Install()
        {
            return InstallService();
        }

        public bool Uninstall()
        {
            return UninstallService();
        }

        public bool Run()
        {
            return RunService(new ServiceCtrlCallback(ServiceCtrlHandler));
        }

        public void OnStart(string param)
        {
            string logPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Evritra\\QUATAVIK\\srv\\");

            // CreateSubKey opens the key for writing and creates it if it is absent.
            RegistryKey registry = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Evritra\\quatavik", true);
            string firstrun = registry?.GetValue("firstrun") as string;
            // Only a string value equal to "false", in any case, counts as already run. A missing
            // value, any other text, or a non-string value (which the as-cast turns into null)
            // takes the first-run branch.
            if (firstrun != null && firstrun.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                DirPrivilege.CheckDirectoryPermission(logPath);
            }
            else
            {
                DirPrivilege.NewDirectoryPermission(logPath);
                // The flag is written only after the directory call returns, so a start that fails
                // there leaves the flag unset and runs the first-run branch again next time.
                registry?.SetValue("firstrun", "false");
            }

            // The native config is initialized from the same folder before the managed logger
            // loads its config.
            NativeWrapper.InitConfigFile(logPath);
            // logPath ends in a backslash, so plain concatenation gives
            // ...\Evritra\QUATAVIK\srv\log\QuatavikService.SYSTEM.DotNet.log.
            Logger.Instance.LoadConfig2(logPath + "log\\" + "QuatavikService.SYSTEM.DotNet.log", "VoiceService", "OFF");
            Logger.Instance.Info(GetType().Name, "OnStart", "param=" + param);

            // Writing the version is best effort. Any exception is swallowed so that controller
            // initialization still runs. If the service key is missing, OpenSubKey returns null
            // and the ?. skips the write.
            try
            {
                var ver = Assembly.GetEntryAssembly().GetName().Version;
                Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\QUATAVIKService", true)?.SetValue("Version", ver.ToString());
                Logger.Instance.Info(GetType().Name, "OnStart", $"write service version {ver}");
            }
            catch (Exception)
            {
            }

            VoiceServiceController.Instance.Initial(param);
        }

        public void OnStop()
        {
            Logger.Instance.Info(GetType().Name, nameof(OnStop));
            VoiceServiceController.Instance.Unintial();
        }

        public void OnPowerEvent(uint eventType)
        {
            // The raw event code is cast directly, so its numeric values must match
            // PowerBroadcastStatus; the same holds for SessionChangeReason below.
            VoiceServiceController.Instance.OnPowerEvent((System.ServiceProcess.PowerBroadcastStatus)eventType);
        }

        public void OnSessionEvent(uint eventType)
        {
            VoiceServiceController.Instance.OnSessionChange((System.ServiceProcess.SessionChangeReason)eventType);
        }



        /// <summary>
        /// Only start, stop, power and session codes are acted on. Every other code, such as pause
        /// or shutdown, falls through the switch and does nothing.
        /// </summary>
        static void ServiceCtrlHandler(uint dwCtrl, uint eventType, string message)
        { 
            switch ((ServiceCtrlCode)dwCtrl)
            {
                case ServiceCtrlCode.SERVICE_CONTROL_START:
                    _service.OnStart(message);
                    break;
                case ServiceCtrlCode.SERVICE_CONTROL_STOP:
                    _service.OnStop();
                    break;
                case ServiceCtrlCode.SERVICE_CONTROL_POWEREVENT:
                    _service.OnPowerEvent(eventType);
                    break;
                case ServiceCtrlCode.SERVICE_CONTROL_SESSIONCHANGE:
                    _service.OnSessionEvent(eventType);
                    break;
            }
        }
    }

    /// <summary>
    /// Values 1 to 5, 11, 13 and 14 equal the Win32 SERVICE_CONTROL constants. Start uses 0, so
    /// every value must agree with what ServiceAgent.dll passes as dwCtrl.
    /// </summary>
    internal enum ServiceCtrlCode : int
    { 
        SERVICE_CONTROL_START = 0,
        SERVICE_CONTROL_STOP = 1,
        SERVICE_CONTROL_PAUSE = 2,
        SERVICE_CONTROL_CONTINUE = 3,
        SERVICE_CONTROL_INTERROGATE = 4,
        SERVICE_CONTROL_SHUTDOWN = 5,
        SERVICE_CONTROL_DEVICEEVENT = 11,
        SERVICE_CONTROL_POWEREVENT = 13,
        SERVICE_CONTROL_SESSIONCHANGE = 14
    };
}
