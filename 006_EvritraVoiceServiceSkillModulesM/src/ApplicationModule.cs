/*
 * Declares a client-handled module named Application that forwards app open, close, uninstall and
 * recent-file actions to the client and waits for its reply.
 */
using Evritra.Voice.DataModels;
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class ApplicationModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "Application";
            }
        }

        /// <summary>
        /// UIInput_QUATAVIK is listed so follow-up input for these actions also reaches the client.
        /// </summary>
        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "OpenApp", "CloseApp", "UIInput_QUATAVIK", "UninstallApp", "OpenRecentFileWithApp"
                };
            }
        }
        /// <summary>
        /// Null here leaves ModuleIntents as the only list an action can match.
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
