/*
 * Declares a client-handled module named EditTool. Its only action, UseEditTool, is forwarded to
 * the client with the default 5000 ms wait.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class EditToolModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "EditTool";
            }
        }

        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "UseEditTool"
                };
            }
        }

        /// <summary>
        /// Null control intents leave UseEditTool as the only accepted action.
        /// </summary>
        public override List<string> ControlIntents
        {
            get
            {
                return null;
            }
        }
    }
}
