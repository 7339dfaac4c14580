/*
 * Declares the single Search intent for client-side handling, with no control intents.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class SearchModule : ClientHandledSkillModule
    {
        public override string ModuleName => "Search";

        public override List<string> ModuleIntents => new List<string>
        {
            "Search",
        };

        public override List<string> ControlIntents => null;
    }
}
