/*
 * A Popup subclass with no members of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VoiceAssistantSubtitle.Controls
{
    public class PopupControl : Popup
    {
    }
}
