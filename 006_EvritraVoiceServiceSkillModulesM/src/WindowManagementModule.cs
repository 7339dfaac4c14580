/*
 * Declares the window snapping, sizing, moving and restoring intents, plus ShowDesktop, for
 * client-side handling. It declares no control intents.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class WindowManagementModule : ClientHandledSkillModule
    {
        public override string ModuleName => "WindowManagement";

        public override List<string> ModuleIntents => new List<string>
        {
            "SnapWindow",
            "MaximizeWindow",
            "MinimizeWindow",
            "MoveWindowToDirection",
            "MoveWindowToMonitorLocation",
            "Restore",
            "RestoreMonitor",
            "RestoreWindow",
            "ShowDesktop",
        };


        public override List<string> ControlIntents => null;
    }
}
