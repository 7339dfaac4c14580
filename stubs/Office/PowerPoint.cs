// Stand-in for Microsoft.Office.Interop.PowerPoint (and the MsoTriState of office.dll), the COM
// interop of PowerPoint: only the members the code calls. No PowerPoint is installed here, so
// starting the application fails with "class not registered", as on a machine without Office;
// the other types are only ever reached through a running application.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateMixed = -2,
        msoTriStateToggle = -3,
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationCloseFinalEventHandler(Presentation Pres);

    public class Application
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public Application()
        {
            throw new COMException("PowerPoint is not installed: class not registered", REGDB_E_CLASSNOTREG);
        }

        /// <summary>
        /// These events are never raised in this stub, unlike PowerPoint, which raises them as
        /// presentations open and close and slide shows begin and end.
        /// </summary>
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        public event EApplication_SlideShowEndEventHandler SlideShowEnd;
        public event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;

        /// <summary>
        /// These getters always give null here, while PowerPoint gives live collection and window
        /// objects.
        /// </summary>
        public Presentations Presentations { get; }
        public Presentation ActivePresentation { get; }
        public DocumentWindow ActiveWindow { get; }
        public DocumentWindows Windows { get; }
        public SlideShowWindows SlideShowWindows { get; }
        /// <summary>
        /// Activate and Quit do nothing here, unlike PowerPoint, which brings its window forward or
        /// closes.
        /// </summary>
        public void Activate() { }
        public void Quit() { }
    }

    public interface Presentation
    {
        Slides Slides { get; }
        SlideShowSettings SlideShowSettings { get; }
        string FullName { get; }
    }

    public interface Presentations
    {
        int Count { get; }
        Presentation this[object index] { get; }
    }

    public interface DocumentWindow
    {
        Selection Selection { get; }
        Presentation Presentation { get; }
    }

    public interface DocumentWindows
    {
        int Count { get; }
        DocumentWindow this[int index] { get; }
    }

    public interface Selection
    {
        SlideRange SlideRange { get; }
    }

    public interface SlideRange
    {
        int SlideNumber { get; }
    }

    public interface Slide
    {
        Shapes Shapes { get; }
        int SlideIndex { get; }
        void Select();
    }

    public interface Slides
    {
        int Count { get; }
        Slide this[object index] { get; }
    }

    public interface Shape
    {
        string Name { get; }
        int Id { get; }
    }

    public interface Shapes
    {
        int Count { get; }
        Shape this[object index] { get; }
    }

    public interface Player
    {
        void Play();
        void Pause();
    }

    public interface SlideShowSettings
    {
        SlideShowWindow Run();
    }

    public interface SlideShowView
    {
        int CurrentShowPosition { get; }
        Slide Slide { get; }
        void Next();
        void Previous();
        void GotoSlide(int Index, Microsoft.Office.Core.MsoTriState ResetSlide = Microsoft.Office.Core.MsoTriState.msoTrue);
        void Exit();
        Player Player(int ShapeId);
    }

    public interface SlideShowWindow
    {
        SlideShowView View { get; }
        int HWND { get; }
    }

    public interface SlideShowWindows
    {
        int Count { get; }
        SlideShowWindow this[int index] { get; }
    }
}
