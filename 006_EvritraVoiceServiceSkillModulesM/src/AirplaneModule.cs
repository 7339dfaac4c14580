using Evritra.Voice.DataModels;
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    /// <summary>
    /// Airplane mode toggle run by the client. UIInput_QUATAVIK lets follow-up UI input reach the same
    /// module.
    /// </summary>
    internal class AirplaneModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "AirplaneMode";
            }
        }

        /// <summary>
        /// UIInput_QUATAVIK is passed on unchanged, as it is handled by the client.
        /// </summary>
        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "TurnOn", "TurnOff", "UIInput_QUATAVIK"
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
