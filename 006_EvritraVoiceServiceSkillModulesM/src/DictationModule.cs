/*
 * Declares a client-handled module named Dictation that forwards text insertion and the enabling
 * and disabling of dictation to the client, which supplies the reply.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class DictationModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "Dictation";
            }
        }

        /// <summary>
        /// Matched against the intent's action without regard to case.
        /// </summary>
        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "InsertText", "EnableDictation", "DisableDictation"
                };
            }
        }

        public override List<string> ControlIntents
        {
            get
            {
                return null;
            }
        }
    }
}
