/*
 * Declares a client-handled module named FileSystem that forwards document creation and ViewThisPC
 * actions to the client and passes on its reply.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class FileSystemModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "FileSystem";
            }
        }

        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "CreateDocument", "ViewThisPC"
                };
            }
        }

        /// <summary>
        /// Null means only the two module intents pass the action check.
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
