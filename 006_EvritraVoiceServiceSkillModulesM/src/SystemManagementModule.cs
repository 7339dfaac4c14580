using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    /// <summary>
    /// Client-handled open and close commands.
    /// </summary>
    internal class SystemManagementModule : ClientHandledSkillModule
    {
        public override string ModuleName => "SystemManagement";

        public override List<string> ModuleIntents => new List<string>
        {
            "Open",
            "Close"
        };

        public override List<string> ControlIntents => null;
    }
}
