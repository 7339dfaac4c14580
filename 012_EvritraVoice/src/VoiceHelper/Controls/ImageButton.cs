using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evritra.Voice.VoiceHelper.Controls
{
    /// <summary>
    /// A button drawn as an image, such as the toast's close button. Its default image and look
    /// come from the ImageButton style in Themes/ResourceDictionaries.xaml.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(nameof(Image), typeof(ImageSource), typeof(ImageButton));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
