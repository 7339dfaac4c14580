/*
 * Declares a client-handled module named MeetingArrange. Its five meeting and reminder actions are
 * forwarded to the client, and the base class does the sending, the waiting and the mapping of the
 * result.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class AIMeetingModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "MeetingArrange";
            }
        }

        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "CreateMeeting", "CreateReminder", "CreateFollowUpMeeting", "JoinMeeting", "RejectMeeting"
                };
            }
        }

        /// <summary>
        /// Null means there are no control intents, so the intent check accepts only the five
        /// actions above.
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
