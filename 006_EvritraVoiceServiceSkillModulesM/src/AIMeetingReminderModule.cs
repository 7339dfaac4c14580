/*
 * Declares a client-handled module named Reminder that forwards CreateMeeting and CreateReminder
 * to the client.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class AIMeetingReminderModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "Reminder";
            }
        }

        /// <summary>
        /// MeetingArrange lists these two actions as well; the intent's Module name, not the
        /// action, decides which module runs.
        /// </summary>
        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "CreateMeeting", "CreateReminder"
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
