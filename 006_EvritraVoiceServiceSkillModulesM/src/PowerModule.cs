/*
 * Declares the power intents for client-side handling and sets a 30000 ms client timeout, which is
 * 30 seconds.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class PowerModule : ClientHandledSkillModule
    {
        public override string ModuleName => "Power";

        public override List<string> ModuleIntents => new List<string>
        {
            "SleepOn",
            "ShutDown",
            "UIInput_QUATAVIK",
        };

        public override List<string> ControlIntents => null;

        public override int ClientTimeout => 30000;
    }
}
