/*
 * Declares the screen brightness, resolution and projection intents that the client handles, with
 * no control intents.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class ScreenModule : ClientHandledSkillModule
    {
        public override string ModuleName => "ScreenSettings";

        public override List<string> ModuleIntents => new List<string>
        {
            "DecreaseBrightness",
            "IncreaseBrightness",
            "SetBrightness",
            "SetResolution",
            "StartProjection",
            "StopProjection",
            "SwitchProjectionMode",
            "UIInput_QUATAVIK",
        };

        public override List<string> ControlIntents => null;
    }
}
