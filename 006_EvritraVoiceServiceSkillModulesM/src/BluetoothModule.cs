/*
 * Declares a client-handled module named Bluetooth that forwards on, off and UI follow-up actions
 * to the client. It returns whatever reply the client sends back within the default 5000 ms.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class BluetoothModule : ClientHandledSkillModule
    {
        private static readonly string ClassName = "BluetoothModule";
        public override string ModuleName
        {
            get
            {
                return "Bluetooth";
            }
        }

        /// <summary>
        /// UIInput_QUATAVIK lets follow-up input from the UI reach this module too.
        /// </summary>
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
        /// <summary>
        /// Null control intents mean an action must be one of the three module intents, compared
        /// without regard to case.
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
