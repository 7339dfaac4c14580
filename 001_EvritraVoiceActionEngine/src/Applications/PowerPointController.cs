/*
 * Drives a running PowerPoint instance through COM for voice commands: starting and ending a slide
 * show, moving between slides, reading the current slide position, and playing or pausing a named
 * media shape. One lazily created instance holds the application object plus cached references to
 * the presentation, slide show window and current slide, and both the handler methods and the
 * commands update them. Commands first look for a slide show window and act on its view when there
 * is one; otherwise they select slides in the editing window, using the cached slide and
 * SlidesCount. COM objects fetched along the way are released through ReleaseObject, and failures
 * inside the try blocks are logged and reported as false or -1 instead of thrown.
 */
using System;
using PPT = Microsoft.Office.Interop.PowerPoint;
using System.Diagnostics;
using Evritra.Voice.Common;
using Evritra.Voice.Common.AppControl;
using Evritra.Voice.ActionEngine.WindowManagement;

namespace Evritra.Voice.ActionEngine.Applications
{
    public partial class PowerPointController
    {
        /// <summary>
        /// Guards the first creation of the singleton in Instance.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Root COM application object; null until CreateNewApplication succeeds, and null again
        /// after QuitPowerPointApplication releases it. Most public commands re-create it on demand
        /// when it is null.
        /// </summary>
        private PPT.Application _pptApplication;
        /// <summary>
        /// Presentation that slide navigation and slide show start act on. The open handler,
        /// OnSlideShowBegin, OpenPresentation and GetCurrentSlideShowIndex replace it, releasing
        /// the old reference first.
        /// </summary>
        private PPT.Presentation _presentation;
        /// <summary>
        /// Cached slide show window. Null means no show is known, which sends commands to
        /// FindCurrentSlideShowWindow and then to the editing-view path; it is cleared when a show
        /// ends or is closed.
        /// </summary>
        private PPT.SlideShowWindow _slideShowWindow = null;
        /// <summary>
        /// Slide tracked for the editing view; NextSlide and PreveSlide step from its SlideIndex,
        /// so they return -1 while it is null.
        /// </summary>
        private PPT.Slide _currentSlide;
        private static string ClassName = typeof(PowerPointController).Name;
        /// <summary>
        /// Slide count of _presentation as last read; it bounds navigation, e.g. with 12 slides
        /// SelectSlideShowView accepts only 1 to 12.
        /// </summary>
        public int SlidesCount { get; set; }

        /// <summary>
        /// Sole instance, created on first access of Instance.
        /// </summary>
        private static PowerPointController _instance;
       
        // Raised when the last open presentation is closed
        public event EventHandler AllPresentationClosed;
        /// <summary>
        /// Raised at the end of the open handler with null event args.
        /// </summary>
        public event EventHandler NewPresentationOpened;

        public static bool IsAvailable
        {
            get
            {
                try
                {
                    // Type.GetTypeFromProgID returns null when the ProgID isn't registered, so
                    // this checks that PowerPoint is installed without starting it; commands check
                    // it again on each call.
                    Type oType = Type.GetTypeFromProgID("PowerPoint.Application");

                    if (oType == null)
                    {
                        return false;
                    }
                    return true;                    
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "IsAvailable", "Failed for {0}", ex.Message);
                }
                return false;                
            }
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from creating two controllers.
        /// </summary>
        public static PowerPointController Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new PowerPointController();
                        }
                    }
                    
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way in. Failures from CreateNewApplication are logged,
        /// so the singleton can exist with a null _pptApplication; Init and the commands retry
        /// creation later.
        /// </summary>
        private PowerPointController()
        {
            Logger.Instance.Info(ClassName, "PowerPointController", "constructor begin");
            try
            {
                if (_pptApplication == null)
                {
                    CreateNewApplication();
                }
                Logger.Instance.Info(ClassName, "PowerPointController", "end");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "PowerPointController", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info(ClassName, "PowerPointController", "constructor end");
        }

        public void ActivePPT()
        {
            try
            {
                Logger.Instance.Info("PowerPointController", "ActivePPT", "Begin");
                // Brings the application forward only when no slide show window is cached. The
                // navigation methods call it after a successful move, so it only switches focus
                // after an editing-view move.
                if (_pptApplication != null && this._slideShowWindow == null)
                {
                    this._pptApplication.Activate();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("PowerPointController", "ActivePPT", "Failed for {0}", ex.Message);
            }
        }

        #region PowerPoint events
        /// <summary>
        /// Open a presentation
        /// Fires when a document is opened. This event occurs after the document window is displayed. 
        /// </summary>
        /// <param name="Pres"></param>
        private void _pptApplication_AfterPresentationOpen(PPT.Presentation Pres)
        {
            Logger.Instance.Info(ClassName, "_pptApplication_AfterPresentationOpen", "Begin");
            PPT.DocumentWindow activeWindow = null;
            PPT.Selection selection = null;
            PPT.SlideRange selSlide = null;
            PPT.Slides slides = null;
            PPT.SlideShowWindows _SlideShowWindows = null;
            PPT.SlideShowView slideShowView = null;
            try
            {
                // The previous presentation reference is released before the new one is stored, so
                // the controller holds a single reference to the current presentation.
                ReleaseObject(_presentation);
                _presentation = Pres;
                if (_presentation != null)
                {
                    slides = _presentation.Slides;
                    SlidesCount = slides.Count;
                }

                // Sets _currentSlide from the editing window's selection, accepting only numbers
                // from 1 to the slide count; e.g. a selection on slide 4 of 10 picks slides[4].
                try
                {
                    activeWindow = _pptApplication.ActiveWindow;
                    selection = activeWindow.Selection;
                    selSlide = selection.SlideRange;
                    int destSlideIndex = selSlide.SlideNumber;
                    if (destSlideIndex > 0 && destSlideIndex <= slides.Count)
                    {
                        ReleaseObject(_currentSlide);
                        _currentSlide = slides[destSlideIndex];
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "CreateNewApplication", "deal with activeWindow failed for {0}", ex.Message);
                    // If the editing window or its selection can't be read, the current slide is
                    // taken from the first slide show window's view instead, when any show is
                    // running.
                    _SlideShowWindows = _pptApplication.SlideShowWindows;
                    if (_SlideShowWindows.Count > 0)
                    {
                        slideShowView = _SlideShowWindows[1].View;                        
                        ReleaseObject(_currentSlide);
                        _currentSlide = slideShowView.Slide;
                    }
                }               
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "_pptApplication_AfterPresentationOpen", "Failed for {0}", ex.Message);
            }
            finally
            {
                // Only the temporary COM objects are released; _presentation and _currentSlide
                // stay held as state.
                ReleaseObject(selSlide);
                ReleaseObject(selection);
                ReleaseObject(slides);
                ReleaseObject(activeWindow);
                ReleaseObject(slideShowView);
                ReleaseObject(_SlideShowWindows);
            }            
            // Raised outside the try, so subscribers are notified even when reading the slides
            // failed.
            NewPresentationOpened?.Invoke(this, null);            
            Logger.Instance.Info(ClassName, "_pptApplication_AfterPresentationOpen", "End");
        }

        #endregion PowerPoint events

        /// <summary>
        /// Retries application creation when the constructor's attempt left _pptApplication null;
        /// does nothing otherwise.
        /// </summary>
        public void Init()
        {
            Logger.Instance.Info(ClassName, "Init", "Begin");
            if (_pptApplication==null)
            {
                CreateNewApplication();
            }
            Logger.Instance.Info(ClassName, "Init", "End");
        }
        
        #region Add Event Handler for PPT;
        private void _pptApplication_SlideShowEnd(PPT.Presentation Pres)
        {
            Logger.Instance.Info(ClassName, "_pptApplication_SlideShowEnd", "Begin");
            // Clearing the cached window makes later commands search for a show again and, finding
            // none, use the editing-view path.
            ReleaseObject(_slideShowWindow);
            _slideShowWindow = null;           
            Logger.Instance.Info(ClassName, "_pptApplication_SlideShowEnd", "End");
        }

        private void _pptApplication_PresentationCloseFinal(PPT.Presentation Pres)
        {
            Logger.Instance.Info(ClassName, "_pptApplication_PresentationCloseFinal", "Begin");
            PPT.Presentations currentPresentations = null;
            try
            {
                currentPresentations = _pptApplication.Presentations;
                // A count of one or fewer is taken as the last presentation closing: the event
                // fires first, then the cached slide, window and presentation state is dropped.
                if (currentPresentations.Count <= 1)
                {
                    AllPresentationClosed?.Invoke(this, null);
                    ReleaseObject(currentPresentations);
                    ReleaseObject(_currentSlide);
                    _currentSlide = null;

                    ReleaseObject(_slideShowWindow);
                    _slideShowWindow = null;
                    _presentation = null;
                    // After the references are dropped, GC.Collect followed by
                    // WaitForPendingFinalizers lets finalizers of unreferenced runtime-callable
                    // wrappers run, so their COM references go away.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();


                }
                else
                {
                    ReleaseObject(currentPresentations);
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "_pptApplication_PresentationCloseFinal", "failed for {0}", ex.Message);
            }
            Logger.Instance.Info(ClassName, "_pptApplication_PresentationCloseFinal", "End");
        }
        #endregion

        #region PPT methods      
        /// <summary>
        /// Decrements the runtime-callable wrapper's reference count with Marshal.ReleaseComObject.
        /// Null is ignored, and exceptions such as the ArgumentException for a non-COM object are
        /// logged, not thrown. Callers that keep a field set it to null themselves afterwards.
        /// </summary>
        private void ReleaseObject(object obj)
        {
            try
            {
                if (obj != null)
                {
                    Logger.Instance.Info(ClassName, "ReleaseObjec", "Begin and  obj is {0}", obj.ToString());
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                }
                obj = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ReleaseObjec", "Failed for {0}", ex.Message);
            }
        }
        
        /// <summary>
        /// Starts a show for the file found by FindTopPPTFile. If PowerPoint isn't registered it
        /// returns false and leaves errorMessage as passed. The already-running check looks only at
        /// the cached window and doesn't search for one.
        /// </summary>
        public bool BeginSlideShow(LocalAppItem currentPPT, ref string errorMessage)
        {
            Logger.Instance.Info(ClassName, "BeginSlideShow", "Begin");
            bool result = false;
            if (IsAvailable)
            {
                string fileName = FindTopPPTFile();
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (null != _slideShowWindow)
                    {
                        errorMessage = Localization.Skills.SpeechStrings.Slides_AlreadyShown;//"The slideshow is already running.";
                        result = false;
                    }
                    else
                        result = OpenPresentation(fileName, ref errorMessage);
                }
                else
                {
                    errorMessage = Localization.Skills.SpeechStrings.Slides_NoOpenPPTFile;//"There is no PPT file opened.";
                    result = false;
                }

            }
            Logger.Instance.Info(ClassName, "BeginSlideShow", "End");
            return result;
        }

        /// <summary>
        /// open PPT
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool OpenPresentation(string fileName, ref string errorMessage)
        {
            // Returns true once SlideShowSettings.Run has been called. errorMessage is set only
            // when no presentation is open, and an exception leaves it unchanged with a false
            // result.
            Logger.Instance.Info(ClassName, "OpenPresentation", "FileName is {0}", fileName);
            PPT.SlideShowSettings slideshowsettings = null;
            PPT.Slides slides = null;
            bool result = false;
            try
            {
                if (_pptApplication == null)
                {
                    CreateNewApplication();
                }
                if (_pptApplication != null)
                {
                    if (_pptApplication.Presentations.Count == 0)
                    {
                        errorMessage = Localization.Skills.SpeechStrings.Slides_NoOpenPPTFile;//"There is no PPT file opened.";
                    }
                    else
                    {
                        // With no tracked presentation, the active one is shown. Otherwise the
                        // open presentation whose FullName equals fileName replaces it, and if
                        // none matches, the tracked one is shown.
                        if (_presentation == null)
                        {
                            if (_pptApplication.ActivePresentation != null)
                            {
                                _presentation = _pptApplication.ActivePresentation;
                                slides = _presentation.Slides;
                                SlidesCount = slides.Count;
                                int[] indices = new int[SlidesCount];
                                for (int i = 0; i < SlidesCount; i++)
                                {
                                    indices[i] = (i + 1);
                                }

                                slideshowsettings = _presentation.SlideShowSettings;
                                // Run starts the show but _slideShowWindow isn't set here;
                                // FindCurrentSlideShowWindow or OnSlideShowBegin fills it in
                                // later.
                                slideshowsettings.Run();
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            PPT.Presentation topPresentation = FindPresentationByName(fileName);
                            if (topPresentation != null)
                            {
                                ReleaseObject(_presentation);
                                _presentation = topPresentation;
                            }
                            slides = _presentation.Slides;
                            SlidesCount = slides.Count;
                            int[] indices = new int[SlidesCount];
                            for (int i = 0; i < SlidesCount; i++)
                            {
                                indices[i] = (i + 1);
                            }

                            slideshowsettings = _presentation.SlideShowSettings;
                            slideshowsettings.Run();
                            result = true;
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OpenPresentation", "Failed for {0}", ex.Message);
            }
            finally
            {
                // The Slides collection and the settings object are released on every path;
                // _presentation is kept.
                ReleaseObject(slides);
                ReleaseObject(slideshowsettings);
            }
            Logger.Instance.Info(ClassName, "OpenPresentation", "end");
            return result;
        }

        /// <summary>
        /// Exits the running show and returns false when no show is found or the exit throws.
        /// Whatever happens, the finally block drops the cached window and, if no presentation is
        /// left open, quits PowerPoint.
        /// </summary>
        public bool CloseCurrentSlideShow(LocalAppItem _currentPPT, ref string errorMsg)
        {
            Logger.Instance.Info(ClassName, "CloseCurrentSlideShow", "Begin");
            bool result = true;
            if (!IsAvailable)
            {
                return false;
            }
            PPT.SlideShowView slideshowView = null;
            PPT.Presentations presentations = null;           
            try
            {                
                if (_pptApplication == null)
                {
                    CreateNewApplication();
                }
                if (_pptApplication == null)
                {
                    // Reached only if creating the application on demand failed; the early return
                    // still runs the finally block.
                    errorMsg = Localization.Skills.SpeechStrings.Slides_NoPPTFilesBeingShown;//"There are not PPT files being shown.";
                    return false;
                }

                if (_slideShowWindow == null)
                {
                    FindCurrentSlideShowWindow();                    
                }

                if (_slideShowWindow != null)
                {
                    slideshowView = _slideShowWindow.View;
                    slideshowView.Exit();                    
                }
                else
                {
                    errorMsg = Localization.Skills.SpeechStrings.Slides_NoPPTFilesBeingShown;//"There are not PPT files being shown.";
                    result = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "CloseCurrentSlideShow", "Failed for {0}", ex.Message);
                result = false;
            }
            finally
            {
                ReleaseObject(slideshowView);
                // The cached window is released and cleared even when the exit failed, so the next
                // command searches again.
                ReleaseObject(_slideShowWindow);
                _slideShowWindow = null;
                
                // This check also runs after the early return or an exception; with zero open
                // presentations PowerPoint is shut down entirely.
                if (_pptApplication != null)
                {
                    presentations = _pptApplication.Presentations;
                    if (presentations.Count == 0)
                    {
                        ReleaseObject(presentations);
                        QuitPowerPointApplication();
                    }                    
                    else
                        ReleaseObject(presentations);
                }
            }

            Logger.Instance.Info(ClassName, "CloseCurrentSlideShow", "End");
            return result;
        }

        /// <summary>
        /// Calls Quit, then always releases and clears the application object and forces a
        /// collection so remaining wrappers are finalized; the next command re-creates the
        /// application. Returns false only if Quit threw.
        /// </summary>
        private bool QuitPowerPointApplication()
        {
            Logger.Instance.Info(ClassName, "QuitPowerPointApplication", "End");
            bool result = true;
            try
            {
                if (_pptApplication != null)
                {
                    _pptApplication.Quit();                   
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "QuitPowerPointApplication", "Failed for {0}", ex.Message);
                result = false;
            }
            finally
            {
                ReleaseObject(_pptApplication);
                _pptApplication = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // A PowerPoint process may stay in memory after an unexpected error or a read-only presentation, so it is ended here.
                if (Process.GetProcessesByName("PowerPoint").Length > 0 || Process.GetProcessesByName("PowerPnt").Length > 0)
                {
                    // Kills the processes found under the first name that has any: PowerPoint
                    // processes if there are some, else PowerPnt ones.
                    Process[] process = Process.GetProcessesByName("PowerPoint");
                    if (process.Length == 0)
                    {
                        process = Process.GetProcessesByName("PowerPnt");
                    }
                    foreach (Process p in process)
                    {
                        p.Kill();
                    }
                }
            }
            Logger.Instance.Info(ClassName, "QuitPowerPointApplication", "End");
            return result;
        }
        #region PPT Functions

        /// <summary>
        /// About PPT slide shows and events
        /// </summary>
        /// <param name="Wn">should not be null</param>
        private void OnSlideShowBegin(PPT.SlideShowWindow Wn)
        {
            // Makes Wn the cached show window and re-reads the active presentation and its slide
            // count, so SlidesCount matches the deck being shown. Wn.ToString() runs before the
            // try, so a null Wn throws to the caller.
            Logger.Instance.Info(ClassName, "OnSlideShowBegin", "Begin and showwindow is {0}", Wn.ToString());
            PPT.Slides slides = null;
            try
            {
                _slideShowWindow = Wn;
                ReleaseObject(_presentation);
                _presentation = _pptApplication.ActivePresentation;
                slides = _presentation.Slides;
                SlidesCount = slides.Count;
                int[] indices = new int[SlidesCount];

                for (int i = 0; i < SlidesCount; i++)
                {
                    indices[i] = (i + 1);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OnSlideShowBegin", "Failed for {0}", ex.Message);
            }
            finally
            {
                // Only the Slides collection is released; Wn is kept as _slideShowWindow.
                ReleaseObject(slides);
            }
            Logger.Instance.Info(ClassName, "OnSlideShowBegin", "End");
        }

        /// <summary>
        /// Get current presentation slide show index, return -1 when failed
        /// </summary>
        /// <returns></returns>
        public int GetCurrentSlideShowIndex()
        {
            Logger.Instance.Info(ClassName, "GetCurrentSlideShowIndex", "Begin");
            int currentIndex = -1;
            PPT.DocumentWindow documentWindow = null;
            PPT.Selection selection = null;
            PPT.SlideRange selSlide = null;
            PPT.Slides slides = null;
            PPT.SlideShowView slideShowView = null;
            PPT.Slide _slide = null;
            try
            {
                if (IsAvailable)
                {
                    // During a show the result is the view's CurrentShowPosition. Otherwise it
                    // comes from the editing window's selected slide, which also resets
                    // _presentation, SlidesCount and _currentSlide.
                    if (_slideShowWindow == null)
                    {
                        FindCurrentSlideShowWindow();
                    }
                    if (_slideShowWindow != null)
                    {
                        slideShowView = _slideShowWindow.View;
                        currentIndex = slideShowView.CurrentShowPosition;
                    }
                    else
                    {
                        if (_pptApplication != null)
                        {
                            ReleaseObject(_presentation);
                            _presentation = _pptApplication.ActivePresentation;
                            slides = _presentation.Slides;
                            SlidesCount = slides.Count;

                            documentWindow = _pptApplication.ActiveWindow;
                            selection = documentWindow.Selection;
                            selSlide = selection.SlideRange;
                            int selSlideIndex = selSlide.SlideNumber;

                            _slide = slides[selSlideIndex];
                            // The result is the looked-up slide's SlideIndex, and _currentSlide is
                            // fetched again at that index so NextSlide and PreveSlide step from
                            // it.
                            currentIndex = _slide.SlideIndex;
                            ReleaseObject(_currentSlide);
                            _currentSlide = slides[currentIndex];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves the result at -1.
                Logger.Instance.Error(ClassName, "GetCurrentSlideShowIndex", "Failed for {0}", ex.Message);
            }
            finally
            {
                ReleaseObject(_slide);
                ReleaseObject(selSlide);
                ReleaseObject(selection);
                ReleaseObject(documentWindow);
                ReleaseObject(slides);
                ReleaseObject(slideShowView);
            }
            Logger.Instance.Info(ClassName, "GetCurrentSlideShowIndex", "End and current Index is: {0}", currentIndex);
            return currentIndex;
        }

        /// <summary>
        /// Next Slide and return the index. return -1 when failed
        /// </summary>
        /// <returns></returns>
        public int NextSlideShowView()
        {
            Logger.Instance.Info(ClassName, "NextSlideShowView", "Begin");
            int newIndex = -1;
            PPT.SlideShowView slideshowView = null;
            try
            {
                if (IsAvailable)
                {
                    if (_slideShowWindow == null)
                    {
                        FindCurrentSlideShowWindow();
                    }
                    if (_slideShowWindow != null)
                    {
                        slideshowView = _slideShowWindow.View;
                        // The show advances only while it is before the last slide, so at the end
                        // it stays put: with SlidesCount 10 and position 10, Next isn't called and
                        // 10 is returned.
                        if (slideshowView.CurrentShowPosition < SlidesCount)
                        {
                            slideshowView.Next();
                        }
                        newIndex = slideshowView.CurrentShowPosition;
                        ReleaseObject(_currentSlide);
                        // _currentSlide follows the show so NextSlide and PreveSlide, used when no
                        // show window is found, step from the slide last shown.
                        _currentSlide = slideshowView.Slide;

                    }
                    else
                    {
                        // No show running: the selection moves in the editing view instead.
                        newIndex = NextSlide();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "NextSlideShowView", "Failed for {0}", ex.Message);
            }
            finally
            {
                ReleaseObject(slideshowView);
            }
            Logger.Instance.Info(ClassName, "NextSlideShowView", "End");
            // ActivePPT acts only when no show window is cached, so this refocuses PowerPoint
            // after an editing-view move.
            if (newIndex >= 0)
            {
                ActivePPT();
            }
            return newIndex;
        }

        private int NextSlide()
        {
            Logger.Instance.Info(ClassName, "NextSlide", "End");
            int newIndex = -1;
            PPT.Slides slides = null;
            PPT.Slide nextSlide = null;
            try
            {
                if (IsAvailable)
                {
                    if (_pptApplication == null)
                    {
                        CreateNewApplication();
                    }
                    if (_pptApplication != null && _presentation != null && _currentSlide != null)
                    {
                        // Steps one past the tracked slide and stops at SlidesCount: from slide 4
                        // of 5 it selects 5 and returns 5; from 5 it computes 6, skips the move
                        // and returns -1.
                        int nextIndex = _currentSlide.SlideIndex + 1;
                        if (nextIndex <= SlidesCount)
                        {
                            slides = _presentation.Slides;
                            ReleaseObject(_currentSlide);
                            // _currentSlide and nextSlide are two fetches of the same index, so
                            // the finally block can release nextSlide while _currentSlide stays
                            // held.
                            _currentSlide = slides[nextIndex];
                            nextSlide = slides[nextIndex];
                            nextSlide.Select();
                            newIndex = nextIndex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Info(ClassName, "NextSlide", "Failed for {0}", ex.Message);
            }
            finally
            {
                ReleaseObject(slides);
                ReleaseObject(nextSlide);
            }
            Logger.Instance.Info(ClassName, "NextSlide", "End and index is {0}", newIndex);
            return newIndex;
        }

        /// <summary>
        /// Previous Slide and return the index. return -1 when failed
        /// </summary>
        /// <returns></returns>
        public int PrevSlideShowView()
        {
            Logger.Instance.Info(ClassName, "PrevSlideShowView", "Begin");
            int newIndex = -1;
            PPT.SlideShowView slideshowView = null;
            try
            {
                if (IsAvailable)
                {
                    if (_slideShowWindow == null)
                    {
                        FindCurrentSlideShowWindow();
                    }
                    if (_slideShowWindow != null)
                    {
                        slideshowView = _slideShowWindow.View;
                        // Moves back only when past the first slide; at position 1 the view is
                        // left alone and 1 is returned.
                        if (slideshowView.CurrentShowPosition > 1)
                        {
                            slideshowView.Previous();
                        }
                        newIndex = slideshowView.CurrentShowPosition;
                    }
                    else
                    {
                        newIndex = PreveSlide();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "PrevSlideShowView", "Failed for {0}", ex.Message);
            }
            finally
            {
                ReleaseObject(slideshowView);
            }
            Logger.Instance.Info(ClassName, "PrevSlideShowView", "End and index is {0}", newIndex);
            if (newIndex >= 0)
            {
                ActivePPT();
            }
            return newIndex;
        }

        private int PreveSlide()
        {
            Logger.Instance.Info(ClassName, "PreveSlide", "begin");
            int newIndex = -1;
            PPT.Slides slides = null;
            PPT.Slide nextSlide = null;
            try
            {
                if (IsAvailable)
                {
                    if (_pptApplication == null)
                    {
                        CreateNewApplication();
                    }
                    if (_pptApplication != null && _presentation != null && _currentSlide != null)
                    {
                        // Steps back from the tracked slide and stops at 1: from slide 2 it
                        // selects 1; from 1 it computes 0 and returns -1.
                        int nextIndex = _currentSlide.SlideIndex - 1;
                        if (nextIndex >= 1)
                        {
                            slides = _presentation.Slides;
                            ReleaseObject(_currentSlide);
                            _currentSlide = slides[nextIndex];
                            nextSlide = slides[nextIndex];
                            nextSlide.Select();
                            newIndex = nextIndex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Info(ClassName, "PreveSlide", "Failed for {0}", ex.Message);
            }
            finally
            {
                ReleaseObject(nextSlide);
                ReleaseObject(slides);
            }
            Logger.Instance.Info(ClassName, "PreveSlide", "End and index is {0}", newIndex);
            return newIndex;
        }
        /// <summary>
        /// Select Slide Ok
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int SelectSlideShowView(int index)
        {
            Logger.Instance.Info(ClassName, "SelectSlideShowView", "begin");
            int newIndex = -1;
            PPT.SlideShowView slideShowView = null;
            PPT.Slides slides = null;
            try
            {
                if (IsAvailable)
                {
                    if (_slideShowWindow == null)
                    {
                        FindCurrentSlideShowWindow();
                    }
                    if (_slideShowWindow != null)
                    {
                        // The index must be in 1..SlidesCount; e.g. 0 or 13 with 12 slides leaves
                        // the result at -1 without moving.
                        if (index <= SlidesCount && index > 0)
                        {
                            slideShowView = _slideShowWindow.View;
                            // msoFalse for ResetSlide keeps the destination slide's animation
                            // state instead of restarting its builds.
                            slideShowView.GotoSlide(index, Microsoft.Office.Core.MsoTriState.msoFalse);
                            newIndex = slideShowView.CurrentShowPosition;
                        }
                    }
                    else
                    {
                        if (index <= SlidesCount && index > 0)
                        {

                            // In the editing view the slide is looked up in _presentation; if that
                            // is null the lookup throws, the error is logged and -1 is returned.
                            ReleaseObject(_currentSlide);
                            slides = _presentation.Slides;
                            _currentSlide = slides[index];
                            slides[index].Select();
                            newIndex = _currentSlide.SlideIndex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SelectSlideShowView", "Failed for {0}", ex.Message);
            }
            finally
            {
                ReleaseObject(slideShowView);
                ReleaseObject(slides);
            }
            Logger.Instance.Info(ClassName, "SelectSlideShowView", "End and newIndex is {0}", newIndex);
            if (newIndex >= 0)
            {
                ActivePPT();
            }
            return newIndex;
        }

        /// <summary>
        /// Play a video in a Presentation
        /// </summary>
        /// <param name="videoName"></param>
        /// <returns></returns>
        public void PlayVideo(string videoName)
        {
            Logger.Instance.Info(ClassName, "PlayVideo", "Begin and videoName is {0}.", videoName);
            if (!IsAvailable)
                return;

            // Works only during a show: with no show window found, it returns without doing
            // anything.
            if (_slideShowWindow == null)
            {
                FindCurrentSlideShowWindow();
            }
            if (_slideShowWindow == null)
                return;

            PPT.SlideShowView _SlideShowView = _slideShowWindow.View;
            // This COM call sits outside the try, so a failure here goes to the caller instead of
            // being logged.
            PPT.Slide _Slide = _SlideShowView.Slide;

            PPT.Shapes _Shapes = null;
            try
            {
                if (_Slide!=null&&_Slide.Shapes != null)
                {
                    _Shapes = _Slide.Shapes;
                    // Shapes are indexed from 1. Both names are lowered before comparing, so
                    // matching ignores case, and only the first match is played; a null videoName
                    // throws inside the try and is logged.
                    for (int i = 1; i <= _Shapes.Count; i++)
                    {
                        if (_Shapes[i].Name.ToLower() == videoName.ToLower())
                        {
                            PPT.Shape shape = _Shapes[i];
                            string name = shape.Name;

                            // The player comes from the show view by the shape's Id, so it
                            // controls playback in the running show.
                            PPT.Player player = _SlideShowView.Player(shape.Id);

                            if (player != null)
                                player.Play();

                            System.Runtime.InteropServices.Marshal.ReleaseComObject(shape);
                            shape = null;
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(player);
                            player = null;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "PlayVideo", "Failed for {0}", ex.Message);
            }
            finally
            {
                // The collection, slide and view are released here; the matched shape and player
                // were released inside the loop.
                ReleaseObject(_Shapes);
                ReleaseObject(_Slide);
                ReleaseObject(_SlideShowView);
            }
            Logger.Instance.Info(ClassName, "PlayVideo", "End.");


        }
        /// <summary>
        /// Pause the playing of video
        /// </summary>
        /// <param name="videoName"></param>
        /// <returns></returns>
        public void PausePlayVideo(string videoName)
        {
            Logger.Instance.Info(ClassName, "PausePlayVideo", "Begin and videoName is {0}.", videoName);
            if (!IsAvailable)
                return;

            if (_slideShowWindow == null)
            {
                FindCurrentSlideShowWindow();
            }
            if (_slideShowWindow == null)
                return;

            // The slide is read from the cached window's view before the try, so a failure here
            // reaches the caller.
            PPT.Slide _Slide = _slideShowWindow.View.Slide;
            try
            {
                if (_Slide != null && _Slide.Shapes != null)
                {
                    // Same case-insensitive, first-match search as PlayVideo, but the player is
                    // paused; the shape count is read once before the loop.
                    for (int i = 1, n = _Slide.Shapes.Count; i <= n; i++)
                    {
                        if (_Slide.Shapes[i].Name.ToLower() == videoName.ToLower())
                        {
                            PPT.Shape shape = _Slide.Shapes[i];
                            string name = shape.Name;
                            PPT.Player player = _slideShowWindow.View.Player(shape.Id);
                            if (player != null)
                                player.Pause();

                            System.Runtime.InteropServices.Marshal.ReleaseComObject(shape);
                            shape = null;
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(player);
                            player = null;

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "PausePlayVideo", "Failed for {0}", ex.Message);
            }
            finally
            {
                // Only the slide is released here.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_Slide);
            }
        }
        #endregion
        #endregion

        #region Utility methods

        /// <summary>
        /// Returns the wrapper for the running show's window, looked up by its HWND, or null when
        /// there is no application, no show, or an exception.
        /// </summary>
        public WindowWrapper GetPresentingWindow()
        {
            try
            {
                if (_pptApplication == null)
                {
                    CreateNewApplication();
                }
                if (_pptApplication == null)
                {
                    Logger.Instance.Warn(ClassName, "GetPresentingWindow", "No PPT file is being shown.");
                    return null;
                }
                else
                {
                    if (_slideShowWindow == null)
                    {
                        FindCurrentSlideShowWindow();
                    }
                    if (_slideShowWindow != null)
                    {
                        return WindowManager.Instance.GetWindow(new IntPtr(_slideShowWindow.HWND));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetPresentingWindow", "GetPresentingHWND failed, exception=" + ex.Message);
            }
            return null;
        }

        private string FindTopPPTFile()
        {
            Logger.Instance.Info(ClassName, "FindTopPPTFile", "Begin");
            // The result is the FullName of the presentation in the first document window, or an
            // empty string when no matching process runs, no window is open, or a call fails;
            // BeginSlideShow treats empty as no open file.
            string fileName = "";
            PPT.DocumentWindows windows = null;
            PPT.DocumentWindow topWindow = null;
            PPT.Presentation topPresentation = null;
            try
            {
                // Nothing is looked up unless a process named PowerPoint or PowerPnt is running.
                if (Process.GetProcessesByName("PowerPoint").Length > 0 || Process.GetProcessesByName("PowerPnt").Length > 0)
                {
                    if (_pptApplication == null)
                    {
                        CreateNewApplication();
                    }
                    if (_pptApplication != null)
                    {
                        windows = _pptApplication.Windows;
                        if (windows.Count > 0)
                        {
                            int topIndex = 1;
                            topWindow = windows[topIndex];
                            topPresentation = topWindow.Presentation;
                            fileName = topPresentation.FullName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "FindTopPPTFile", ex.Message);
            }
            finally
            {
                ReleaseObject(windows);
                ReleaseObject(topWindow);
                ReleaseObject(topPresentation);
            }
            Logger.Instance.Info(ClassName, "FindTopPPTFile", "End and fileName is {0}", fileName);
            return fileName;
        }

        /// <summary>
        /// Returns the open presentation whose full path matches fileName, or null if none does.
        /// </summary>
        private PPT.Presentation FindPresentationByName(string fileName)
        {
            // Comparison is exact string equality on FullName. Non-matching candidates are
            // released, but the match is returned unreleased, so the caller owns it; the finally
            // block releases the collection even on that early return.
            PPT.Presentations presentations = _pptApplication.Presentations;
            try
            {
                for (int i = 1; i <= presentations.Count; i++)
                {
                    PPT.Presentation candidate = presentations[i];
                    if (candidate.FullName == fileName)
                        return candidate;
                    ReleaseObject(candidate);
                }
            }
            finally
            {
                ReleaseObject(presentations);
            }
            return null;
        }

        /// <summary>
        /// Find the first running slide show window
        /// </summary>
        private void FindCurrentSlideShowWindow()
        {
            Logger.Instance.Info(ClassName, "FindCurrentPresentFile", "Begin");
            PPT.SlideShowWindows showWindows = null;
            try
            {
                if (Process.GetProcessesByName("PowerPoint").Length > 0 || Process.GetProcessesByName("PowerPnt").Length > 0)
                {
                    if (_pptApplication == null)
                    {
                        CreateNewApplication();
                    }
                    if (_pptApplication != null)
                    {
                        showWindows = _pptApplication.SlideShowWindows;
                        // Takes the first show window, as COM collections are indexed from 1, and
                        // leaves _slideShowWindow unchanged when none exists; the collection is
                        // released but the window kept.
                        if (showWindows.Count >= 1)
                        {
                            _slideShowWindow = showWindows[1];                            
                        }                       
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "FindCurrentPresentFile", "Failed for {0}", ex.Message);
            }
            finally
            {
                ReleaseObject(showWindows);
            }
            Logger.Instance.Info(ClassName, "FindCurrentPresentFile", "end");
        }
        #endregion
    }
}
