/*
 * Declares the settings profile intents for the client and sets ClientTimeout to 10 seconds,
 * converted through TimeSpan to 10000 milliseconds.
 */
using System;
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class SettingProfileModule : ClientHandledSkillModule
    {
        public override string ModuleName => "SettingsProfile";

        public override List<string> ModuleIntents => new List<string>
        {
            "ApplyProfile",
            "EditProfile",
            "SaveProfile",
        };

        public override List<string> ControlIntents => null;

        public override int ClientTimeout => Convert.ToInt32(TimeSpan.FromSeconds(10).TotalMilliseconds);
    }
}
