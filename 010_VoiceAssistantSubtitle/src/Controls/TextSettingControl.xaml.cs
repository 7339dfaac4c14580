/*
 * Lets the user step the subtitle font size and choose a subtitle font color. Each button click is
 * first reported through the QUATAVIKLudp singleton. The size buttons treat the number shown in
 * FontSizeTBK as the current size, change it by 10 within fixed bounds, and raise FontSizeChanged
 * for ancestor elements. The color buttons map their Tag to a font color on the SubtitleViewModel
 * found in DataContext.
 */
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.VoiceViewModel;
using System.Windows;
using System.Windows.Controls;
using VoiceAssistantSubtitle.ViewModel;

namespace VoiceAssistantSubtitle.Controls
{
    /// <summary>
    /// TextSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextSettingControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets a handler attached on any ancestor element receive this event.
        /// </summary>
        public static readonly RoutedEvent FontSizeChangedEvent = EventManager.RegisterRoutedEvent("FontSizeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextSettingControl));
        public event RoutedEventHandler FontSizeChanged
        {
            add { this.AddHandler(FontSizeChangedEvent, value); }
            remove { this.RemoveHandler(FontSizeChangedEvent, value); }
        }

        /// <summary>
        /// Called only after FontSizeTBK.Text holds the new size, so handlers that read that text
        /// see the updated value.
        /// </summary>
        private void RaiseFontSizeChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(FontSizeChangedEvent);
            RaiseEvent(args);
        }

        public TextSettingControl()
        {
            InitializeComponent();
        }

        private void FontSubBtn_Click(object sender, RoutedEventArgs e)
        {
            // The click is reported before parsing, so it is reported even when the size does not
            // change.
            QUATAVIKLudp.Instance.Ludp_Subtitle_ReduceClick();
            var fontValue = 0.0;
            if (double.TryParse(FontSizeTBK.Text, out fontValue))
            {
                // Example: 30 becomes 20, but 20 stays 20. If the text is not a number, nothing
                // changes and no event is raised.
                if (fontValue > 20)
                {
                    FontSizeTBK.Text = (fontValue - 10).ToString();
                    this.RaiseFontSizeChangedEvent(); // 引发自定义事件
                }
            }
        }

        private void FontAddBtn_Click(object sender, RoutedEventArgs e)
        {
            QUATAVIKLudp.Instance.Ludp_Subtitle_EnlargeClick();
            var fontValue = 0.0;
            if (double.TryParse(FontSizeTBK.Text, out fontValue))
            {
                // Example: 50 becomes 60, but 60 stays 60. With 10-point steps starting from 20,
                // sizes run from 20 to 60.
                if (fontValue < 60)
                {
                    FontSizeTBK.Text = (fontValue + 10).ToString();
                    this.RaiseFontSizeChangedEvent(); // 引发自定义事件
                }
            }
        }

        private void FontColorBtn_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var subtitle = this.DataContext as SubtitleViewModel;
            // If either the button or the view model is missing, the method returns before the
            // click is reported.
            if (button is null || subtitle is null) return;
            QUATAVIKLudp.Instance.Ludp_Subtitle_ColourClick(button.Tag ?.ToString());
            // A Tag that matches no case leaves FontColor unchanged, although the click was still
            // reported.
            switch (button.Tag as string)
            {
                case "BlueSky":
                    subtitle.FontColor = E_SubtileFontColor.Sky;
                    break;
                case "Green":
                    subtitle.FontColor = E_SubtileFontColor.Green;
                    break;
                case "SilverGray":
                    subtitle.FontColor = E_SubtileFontColor.Gray;
                    break;
                case "Pink":
                    subtitle.FontColor = E_SubtileFontColor.Pink;
                    break;
                case "Yellow":
                    subtitle.FontColor = E_SubtileFontColor.Yellow;
                    break;
                case "Red":
                    subtitle.FontColor = E_SubtileFontColor.Red;
                    break;
            }
        }
    }
}
