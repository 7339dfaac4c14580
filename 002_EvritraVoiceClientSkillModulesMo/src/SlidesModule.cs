/*
 * Controls a PowerPoint slide show by voice through the PowerPointController singleton and reports
 * each outcome as a spoken result. Two dispatch methods map incoming action names onto the same
 * private helpers. ExecuteResponse handles slide-specific actions, while
 * ExecuteResponse_ControlIntents maps generic playback and scroll verbs. The navigation helpers
 * treat a -1 return from the controller as failure, reported as Degraded, and report Success
 * otherwise. When the show is already on the requested slide they call ActivePPT instead of
 * moving, and still report success.
 */
using Evritra.Voice.ActionEngine.Applications;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using System;
using System.Linq;
using Evritra.Voice.Localization.Skills;
using Names = Evritra.Voice.DataModels.Names;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    /// <summary>
    /// Governs speech module for controlling slides- related system commands.
    /// </summary>
    class SlidesModule : ClientSkillModule
    {
        private static readonly string ClassName = "SlidesModule";

        #region --- Client Skill Module implementation ---
        public override string ModuleName => "Slides";

        protected override void CreateResponse(DCCSResponseData dccsData)
        {            
            //Nothing to do here
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            var session = new SkillModuleResult();

            // Action names are matched exactly and case-sensitively. An unknown name is logged and
            // answered with Unsupported, marked Failed.
            switch (dccsData.Action)
            {
                case "BeginSlideshow":
                    session = BeginSlideShow();
                    break;
                case "EndSlideshow":
                    session = EndSlideShow();
                    break;
                case "GoToPreviousSlide":
                    session = GoToPreviousSlide();
                    break;
                case "GoToNextSlide":
                    session = GoToNextSlide();
                    break;
                case "GoToFirstSlide":
                    session = GoToFirstSlide();
                    break;
                case "GoToLastSlide":
                    session = GoToLastSlide();
                    break;
                case "GoToSlide":
                    session = GoToTargetSlide(dccsData);
                    break;
                default:
                    Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to find required Action: " + dccsData.Action);
                    session.Response = SpeechStrings.Unsupported;
                    session.Result = ProcessResult.Failed;
                    break;
            }

            return session;
        }

        protected override void CreateResponse_ControlIntents(DCCSResponseData dccsData)
        {
            //Nothing to do here
        }

        protected override SkillModuleResult ExecuteResponse_ControlIntents(DCCSResponseData dccsData)
        {
            var session = new SkillModuleResult();

            // Several generic verbs share a helper. Play and Resume start the show, Stop and Pause
            // end it, Previous and ScrollUp go back one slide, and Next and ScrollDown go forward.
            // StartOver returns to the first slide. No generic verb reaches the last slide or a
            // numbered slide.
            switch (dccsData.Action)
            {
                case "Play":
                case "Resume":
                    session = BeginSlideShow();
                    break;
                case "Stop":
                case "Pause":
                    session = EndSlideShow();
                    break;
                case "Previous":
                case "ScrollUp":
                    session = GoToPreviousSlide();
                    break;
                case "Next":
                case "ScrollDown":
                    session = GoToNextSlide();
                    break;
                case "StartOver":
                    session = GoToFirstSlide();
                    break;
                default:
                    Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to find required Action: " + dccsData.Action);
                    session.Response = SpeechStrings.Unsupported;
                    session.Result = ProcessResult.Failed;
                    break;
            }

            return session;
        }
        #endregion

        #region -- private function --
        private SkillModuleResult BeginSlideShow()
        {
            var skillResult = new SkillModuleResult();

            string error = "";
            // The controller is called with a null first argument and can set error through the
            // ref parameter. Because error starts empty, a failure that leaves it empty speaks the
            // localized failure text; otherwise the controller's own message is spoken verbatim.
            bool begin = PowerPointController.Instance.BeginSlideShow(null, ref error);
            if (begin)
            {
                skillResult.Response = SpeechStrings.Slides_BeginSlideshow;
                skillResult.Result = ProcessResult.Success;
            }
            else
            {
                skillResult.Response = string.IsNullOrEmpty(error) ? SpeechStrings.Slides_BeginSlideshowFailed : error;
                skillResult.Result = ProcessResult.Degraded;
            }
            return skillResult;
        }

        private SkillModuleResult EndSlideShow()
        {
            var skillResult = new SkillModuleResult();
            string error = "";
            // Handles failure the same way as BeginSlideShow. A false return with a non-empty
            // error speaks the controller's message; otherwise the localized end-failure text is
            // spoken.
            bool end = PowerPointController.Instance.CloseCurrentSlideShow(null, ref error);
            if (end)
            {
                skillResult.Response = SpeechStrings.Slides_EndSlideshow;
                skillResult.Result = ProcessResult.Success;
            }
            else
            {
                skillResult.Response = string.IsNullOrEmpty(error) ? SpeechStrings.Slides_EndSlideshowFailed : error;
                skillResult.Result = ProcessResult.Degraded;
            }
            return skillResult;
        }

        private SkillModuleResult GoToPreviousSlide()
        {
            var skillResult = new SkillModuleResult();
            // Slide indexes are one-based, so 1 is the first slide. The -1 checks below treat -1
            // from the controller as an index that could not be read.
            int currentSlideIndex = PowerPointController.Instance.GetCurrentSlideShowIndex();
            if (currentSlideIndex == 1)
            {
                skillResult.Response = SpeechStrings.Slides_AlreadyOnFirstSlide;
                skillResult.Result = ProcessResult.Success;
                //requirements: ppt rise up when speak cmd
                PowerPointController.Instance.ActivePPT();
            }
            else
            {
                // The move is attempted even when the index read returned -1, and a -1 from either
                // call then gives the Degraded failure response. Example: current index 4 and a
                // non-negative move result give Slides_GoToPreviousSlide with Success.
                var prev = PowerPointController.Instance.PrevSlideShowView();
                if (currentSlideIndex == -1 || prev == -1)
                {
                    skillResult.Response = SpeechStrings.Slides_GoToPreviousSlideFailed;
                    skillResult.Result = ProcessResult.Degraded;
                }
                else
                {
                    skillResult.Response = SpeechStrings.Slides_GoToPreviousSlide;
                    skillResult.Result = ProcessResult.Success;
                }
            }
            return skillResult;
        }

        private SkillModuleResult GoToNextSlide()
        {
            var skillResult = new SkillModuleResult();
            int currentSlideIndex = PowerPointController.Instance.GetCurrentSlideShowIndex();
            // The last slide is recognised by comparing the current index with SlidesCount. With
            // 10 slides and the show on slide 10, the reply is AlreadyOnLastSlide and no move is
            // made.
            if (currentSlideIndex == PowerPointController.Instance.SlidesCount)
            {
                skillResult.Response = SpeechStrings.Slides_AlreadyOnLastSlide;
                skillResult.Result = ProcessResult.Success;
                //requirements: ppt rise up when speak cmd
                PowerPointController.Instance.ActivePPT();
            }
            else
            {
                // As in GoToPreviousSlide, a -1 from either the index read or the move marks the
                // result Degraded.
                var next = PowerPointController.Instance.NextSlideShowView();
                if (currentSlideIndex == -1 || next == -1)
                {
                    skillResult.Response = SpeechStrings.Slides_GoToNextSlideFailed;
                    skillResult.Result = ProcessResult.Degraded;
                }
                else
                {
                    skillResult.Response = SpeechStrings.Slides_GoToNextSlide;
                    skillResult.Result = ProcessResult.Success;
                }
            }
            return skillResult;
        }

        private SkillModuleResult GoToFirstSlide()
        {
            var skillResult = new SkillModuleResult();
            int currentIndex = PowerPointController.Instance.GetCurrentSlideShowIndex();
            // Only a current index of exactly 1 short-circuits. Any other value, including -1,
            // leads to SelectSlideShowView(1), and only a -1 return from that call counts as
            // failure.
            if (currentIndex == 1)
            {
                skillResult.Response = SpeechStrings.Slides_AlreadyOnFirstSlide;
                skillResult.Result = ProcessResult.Success;
                //requirements: ppt rise up when speak cmd
                PowerPointController.Instance.ActivePPT();
            }                
            else if (PowerPointController.Instance.SelectSlideShowView(1) == -1)
            {
                skillResult.Response = SpeechStrings.Slides_GoToFirstSlideFailed;
                skillResult.Result = ProcessResult.Degraded;
            }
            else
            {
                skillResult.Response = SpeechStrings.Slides_GoToFirstSlide;
                skillResult.Result = ProcessResult.Success;
            }
            return skillResult;
        }

        private SkillModuleResult GoToLastSlide()
        {
            var skillResult = new SkillModuleResult();
            int currentIndex = PowerPointController.Instance.GetCurrentSlideShowIndex();
            // The last-slide target is SlidesCount, which is read again for the
            // SelectSlideShowView call below. With 12 slides and the show on slide 5, slide 12 is
            // selected.
            if (currentIndex == PowerPointController.Instance.SlidesCount)
            {
                skillResult.Response = SpeechStrings.Slides_AlreadyOnLastSlide;
                skillResult.Result = ProcessResult.Success;
                //requirements: ppt rise up when speak cmd
                PowerPointController.Instance.ActivePPT();
            }
            else if(PowerPointController.Instance.SelectSlideShowView(PowerPointController.Instance.SlidesCount) == -1)
            {
                skillResult.Response = SpeechStrings.Slides_GoToLastSlideFailed;
                skillResult.Result = ProcessResult.Degraded;
            }
            else
            {
                skillResult.Response = SpeechStrings.Slides_GoToLastSlide;
                skillResult.Result = ProcessResult.Success;
            }
            return skillResult;
        }

        private SkillModuleResult GoToTargetSlide(DCCSResponseData dccsData)
        {
            var skillResult = new SkillModuleResult();

            // The slide number comes from the first value of the Ordinal property, whose key is
            // matched ignoring case. A missing property, empty text or non-integer text falls
            // through to the generic error response marked Degraded.
            string strOridinal = dccsData?.Properties
                ?.FirstOrDefault(e => e.Key.Equals(Names.PropertyNames.Ordinal, StringComparison.OrdinalIgnoreCase))
                ?.Values?[0];

            if (!string.IsNullOrEmpty(strOridinal) && int.TryParse(strOridinal, out int targetIndex))
            {
                int currentIndex = PowerPointController.Instance.GetCurrentSlideShowIndex();
                // Example: ordinal "3" while slide 3 is showing speaks Slides_AlreadyOnTargetSlide
                // formatted with 3. The same ordinal while slide 7 is showing selects slide 3. The
                // number is passed to SelectSlideShowView without a range check, so only its -1
                // result reports failure.
                if(targetIndex == currentIndex)
                {
                    skillResult.Response = string.Format(SpeechStrings.Slides_AlreadyOnTargetSlide, targetIndex);
                    skillResult.Result = ProcessResult.Success;
                    //requirements: ppt rise up when speak cmd
                    PowerPointController.Instance.ActivePPT();
                }
                else if (PowerPointController.Instance.SelectSlideShowView(targetIndex) == -1)
                {
                    skillResult.Response = string.Format(SpeechStrings.Slides_GoToTargetSlideFailed, targetIndex);
                    skillResult.Result = ProcessResult.Degraded;
                }
                else
                {
                    skillResult.Response = string.Format(SpeechStrings.Slides_GoToTargetSlide, targetIndex);
                    skillResult.Result = ProcessResult.Success;
                }
            }
            else
            {
                skillResult.Response = SpeechStrings.ErrorResponse;
                skillResult.Result = ProcessResult.Degraded;
            }

            return skillResult;
        }
        #endregion
    }
}
