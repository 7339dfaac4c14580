/*
 * Declares a client-handled module named Battery that forwards battery percentage, remaining-time
 * and power-mode actions to the client, which supplies the reply.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class BatteryModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "Battery";
            }
        }

        /// <summary>
        /// These are matched without regard to case, so queryremainingtime is accepted too.
        /// </summary>
        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "QueryRemainingPercentage", "QueryRemainingTime", "SetPowerMode"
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
