/*
 * A toggle button with four image slots, one for each pairing of checked or unchecked with hovered
 * or not. They are stored as WPF dependency properties so styles, triggers and bindings can set
 * them. The static constructor registers the properties before any instance exists, and the CLR
 * wrappers only read and write those registrations.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace VoiceAssistantSubtitle.Controls
{
    public class ImageToggleButton : ToggleButton
    {
        /// <summary>
        /// Each image property is registered with a null default, so a state shows no image until a
        /// style or binding supplies one.
        /// </summary>
        public static readonly DependencyProperty ImageNormalProperty;
        public static readonly DependencyProperty ImageCheckedProperty;

        public static readonly DependencyProperty ImageUnCheckHoverProperty;

        public static readonly DependencyProperty ImageCheckedHoverProperty;

        static ImageToggleButton()
        {
            ImageNormalProperty = DependencyProperty.Register("ImageNormal", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));
            ImageCheckedProperty = DependencyProperty.Register("ImageChecked", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));
            ImageUnCheckHoverProperty = DependencyProperty.Register("ImageUnCheckHover", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));
            ImageCheckedHoverProperty = DependencyProperty.Register("ImageCheckedHover", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));

            // Overriding the default style key makes WPF look up the theme style keyed by this
            // type instead of reusing ToggleButton's look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageToggleButton), new FrameworkPropertyMetadata(typeof(ImageToggleButton)));
        }

        public ImageSource ImageNormal
        {
            get { return (ImageSource)GetValue(ImageNormalProperty); }
            set { SetValue(ImageNormalProperty,value); }
        }
        public ImageSource ImageChecked
        {
            get { return (ImageSource)GetValue(ImageCheckedProperty); }
            set { SetValue(ImageCheckedProperty, value); }
        }
        public ImageSource ImageUnCheckHover
        {
            get { return (ImageSource)GetValue(ImageUnCheckHoverProperty); }
            set { SetValue(ImageUnCheckHoverProperty, value); }
        }
        public ImageSource ImageCheckedHover
        {
            get { return (ImageSource)GetValue(ImageCheckedHoverProperty); }
            set { SetValue(ImageCheckedHoverProperty, value); }
        }




        /// <summary>
        /// Only forwards to the base handler, which keeps the Unchecked event raised.
        /// </summary>
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
        }
    }
}
