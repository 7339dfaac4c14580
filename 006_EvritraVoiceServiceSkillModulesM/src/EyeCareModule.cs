/*
 * Declares a client-handled module named EyeCareMode that forwards on, off and UI follow-up
 * actions to the client.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class EyeCareModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "EyeCareMode";
            }
        }

        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                   "TurnOff", "TurnOn", "UIInput_QUATAVIK"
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

        /// <summary>
        /// Waits 10000 ms for the client's reply, twice the 5000 ms default.
        /// </summary>
        public override int ClientTimeout
        {
            get
            {
                return 10000;
            }
        }
    }
}
