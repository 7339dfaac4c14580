using System;
using PPT = Microsoft.Office.Interop.PowerPoint;
using Evritra.Voice.Common;

namespace Evritra.Voice.ActionEngine.Applications
{
    public partial class PowerPointController
    {
        /// <summary>
        /// Connects to PowerPoint (the running instance, else a new one) and follows its
        /// presentations and slide shows through the application events. Leaves _pptApplication
        /// null when PowerPoint cannot be started.
        /// </summary>
        private void CreateNewApplication()
        {
            Logger.Instance.Info(ClassName, "CreateNewApplication", "Begin");
            try
            {
                _pptApplication = new PPT.Application();
                _pptApplication.AfterPresentationOpen += _pptApplication_AfterPresentationOpen;
                _pptApplication.SlideShowBegin += OnSlideShowBegin;
                _pptApplication.SlideShowEnd += _pptApplication_SlideShowEnd;
                _pptApplication.PresentationCloseFinal += _pptApplication_PresentationCloseFinal;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "CreateNewApplication", "Failed for {0}", ex.Message);
                _pptApplication = null;
            }
            Logger.Instance.Info(ClassName, "CreateNewApplication", "End");
        }
    }
}
