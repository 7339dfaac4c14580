using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    /// <summary>
    /// Client-handled touchpad enable and disable.
    /// </summary>
    internal class TouchpadModule : ClientHandledSkillModule
    {
        public override string ModuleName => "Touchpad";

        public override List<string> ModuleIntents => new List<string>
        {
            "EnableTouchpad",
            "DisableTouchpad",
            "UIInput_QUATAVIK",
        };

        public override List<string> ControlIntents => null;
    }
}
