/*
 * Declares a client-handled module named DesktopLayout that forwards LoadLayout and SaveLayout to
 * the client and waits longer than the default for the reply.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class DesktopLayoutModule : ClientHandledSkillModule
    {
        public override string ModuleName
        {
            get
            {
                return "DesktopLayout";
            }
        }

        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "LoadLayout", "SaveLayout"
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

        public override int ClientTimeout
        {
            get
            {
                // A TimeSpan of 10 seconds gives 10000.0 total milliseconds, which is converted to
                // the int 10000 that the base class passes to WaitOne.
                return Convert.ToInt32(TimeSpan.FromSeconds(10).TotalMilliseconds);
            }
        }
    }
}
