/*
 * Picks one of three modes from the command-line arguments: install, uninstall, or running as a
 * service through the native agent.
 */
using System;
using System.Linq;
using System.ServiceProcess;

namespace Evritra.Voice.VoiceAssistantService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // The constructor stores this instance in the static field that the native control
            // callback dispatches to, so it has to exist before Run is called.
            var serv = new ServiceWrapper();
            var args = Environment.GetCommandLineArgs();

            // Arguments are matched by substring, and install is checked first, so it wins when
            // both switches are given.
            int install = args.Count(arg => arg.Contains("/install") || arg.Contains("-install"));
            if (install > 0)
            {
                serv.Install();
                return;
            }

            int uninstall = args.Count(arg => arg.Contains("/uninstall") || arg.Contains("-uninstall"));
            if (uninstall > 0)
            {
                var success = serv.Uninstall();
                System.Console.WriteLine(success ? "Uninstall Success" : "Uninstall Failed");
                return;
            }

            serv.Run();
        }
    }
}
