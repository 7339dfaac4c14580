/*
 * Code-behind for a user control that only builds its XAML-defined content when constructed; the
 * Loaded handler contains no statements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VoiceAssistantSubtitle.Controls
{
    /// <summary>
    /// StatusControlButton.xaml 的交互逻辑
    /// </summary>
    public partial class StatusControlButton : UserControl
    {
        public StatusControlButton()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
