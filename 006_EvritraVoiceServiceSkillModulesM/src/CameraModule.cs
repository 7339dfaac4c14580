/*
 * Declares a client-handled module named Camera that forwards privacy-mode, on, off and UI
 * follow-up actions to the client and passes on its reply.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class CameraModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "Camera";
            }
        }

        /// <summary>
        /// UIInput_QUATAVIK is listed so UI follow-ups reach the client.
        /// </summary>
        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "DisablePrivacyMode", "EnablePrivacyMode", "TurnOff", "TurnOn", "UIInput_QUATAVIK"

                };
            }
        }

        /// <summary>
        /// Other modules share TurnOn and TurnOff; dispatch by the intent's Module name keeps them
        /// apart.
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
