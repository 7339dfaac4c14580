/*
 * Hosts the voice controller through the framework's ServiceBase instead of the native agent.
 * Start runs the same sequence: the first-run flag, the log folder, logging, then a best-effort
 * version write before the controller starts. Session and power notifications are turned on,
 * logged, and forwarded to the controller.
 */
using Evritra.Voice.AssistantService;
using Evritra.Voice.Common;
using Microsoft.Win32;
using System;
using System.ServiceProcess;

namespace Evritra.Voice.VoiceAssistantService
{
    public partial class VoiceAssistantService : ServiceBase
    {
        public VoiceAssistantService()
        {
            InitializeComponent();
            // These flags must be set before the service runs; without them ServiceBase never
            // calls OnSessionChange or OnPowerEvent.
            CanHandleSessionChangeEvent = true;
            CanHandlePowerEvent = true;
        }

        protected override void OnStart(string[] args)
        {
            string logPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Evritra\\QUATAVIK\\srv\\");

            // Unlike CreateSubKey, OpenSubKey returns null when the key is missing. Then firstrun
            // stays null, the first-run branch runs on every start, and the SetValue is skipped.
            RegistryKey registry = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\quatavik", true);
            string firstrun = registry?.GetValue("firstrun") as string;
            // string.Equals accepts a null firstrun and returns false, so a missing value leads to
            // the first-run branch.
            if (string.Equals(firstrun, "false", StringComparison.OrdinalIgnoreCase))
            {
                DirPrivilege.CheckDirectoryPermission(logPath);
            }
            else
            {
                DirPrivilege.NewDirectoryPermission(logPath);
                registry?.SetValue("firstrun", "false");
            }

            NativeWrapper.InitConfigFile(logPath);
            Logger.Instance.LoadConfig2(logPath + "log\\" + "QuatavikService.SYSTEM.DotNet.log", "VoiceService", "OFF");
            Logger.Instance.Info(GetType().Name, nameof(OnStart));

            try
            {
                var ver = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\QUATAVIKService", true)?.SetValue("Version", ver.ToString());
                Logger.Instance.Info(GetType().Name, "OnStart", $"write service version {ver}");
            }
            catch (Exception)
            {
            }

            // There is no start parameter in this host, so the controller gets null.
            VoiceServiceController.Instance.Initial(null);
        }

        protected override void OnStop()
        {
            Logger.Instance.Info(GetType().Name, nameof(OnStop));
            VoiceServiceController.Instance.Unintial();
        }

        protected override void OnSessionChange(SessionChangeDescription Description)
        {
            // The session id is only logged; just the reason reaches the controller.
            Logger.Instance.Info(GetType().Name, $"{nameof(OnSessionChange)} {Description.Reason} {Description.SessionId}");
            VoiceServiceController.Instance.OnSessionChange(Description.Reason);
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Logger.Instance.Info(GetType().Name, $"{nameof(OnPowerEvent)} {powerStatus}");
            VoiceServiceController.Instance.OnPowerEvent(powerStatus);
            // Returning true tells ServiceBase the power request is accepted; for a suspend query
            // that grants it.
            return true;
        }
    }
}
