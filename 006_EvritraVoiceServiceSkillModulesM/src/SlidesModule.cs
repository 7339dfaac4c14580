/*
 * Declares seven slideshow navigation intents for client-side handling. Unlike most modules here
 * it also lists nine control intents, such as Next, Previous and StartOver.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class SlidesModule : ClientHandledSkillModule
    {
        public override string ModuleName => "Slides";

        public override List<string> ModuleIntents => new List<string>
        {
            "BeginSlideshow",
            "EndSlideshow",
            "GoToPreviousSlide",
            "GoToNextSlide",
            "GoToFirstSlide",
            "GoToLastSlide",
            "GoToSlide",
        };

        public override List<string> ControlIntents => new List<string>
        {
            "Play",
            "Stop",
            "Pause",
            "Resume",
            "Next",
            "Previous",
            "StartOver",
            "ScrollDown",
            "ScrollUp"
        };
    }
}
