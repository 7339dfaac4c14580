/*
 * Declares a client-handled module named Font that forwards SetFont to the client and passes on
 * its reply.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class FontSettingModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "Font";
            }
        }

        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "SetFont"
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
        /// Allows 10000 ms, twice the default 5000 ms, before the call is answered with a timeout
        /// error.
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
