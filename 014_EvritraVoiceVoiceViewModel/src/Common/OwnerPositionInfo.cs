using System.Windows;

namespace Evritra.Voice.VoiceViewModel.Common
{
    /// <summary>
    /// Where a window that others are placed against (the ball, the voice panel) stands: its
    /// top-left corner and its size.
    /// </summary>
    public class OwnerPositionInfo
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public Size LocalSize { get; set; }
    }
}
