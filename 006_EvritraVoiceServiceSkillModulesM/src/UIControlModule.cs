/*
 * Declares the single RefreshPage intent for client-side handling, with no control intents.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class UIControlModule : ClientHandledSkillModule
    {
        public override string ModuleName => "UIControl";

        public override List<string> ModuleIntents => new List<string>
        {
            "RefreshPage"
        };

        public override List<string> ControlIntents => null;
    }
}
