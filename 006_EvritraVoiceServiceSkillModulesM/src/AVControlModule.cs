/*
 * Declares a service-handled module named AVControl, which may run under any of the three logon
 * states its base class allows.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class AVControlModule : ServiceHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "AVControl";
            }
        }

        /// <summary>
        /// With both intent lists null, ServiceSkillModule.PerformIntent matches no action and
        /// answers Failed with Unsupported.
        /// </summary>
        public override List<string> ModuleIntents
        {
            get
            {
                return null;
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
