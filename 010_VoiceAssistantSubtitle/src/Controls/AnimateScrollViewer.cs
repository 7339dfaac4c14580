/*
 * Lets a storyboard scroll a ScrollViewer: the attached CurrentVerticalOffset double is the
 * animation target, and its change callback passes each new value to ScrollToVerticalOffset on the
 * element it is attached to.
 */
using System.Windows;
using System.Windows.Controls;

namespace VoiceAssistantSubtitle.Controls
{
    /// <summary>
    /// ScrollViewer.VerticalOffset is read-only, so animations target the attached
    /// CurrentVerticalOffset instead; each change scrolls the viewer it is set on.
    /// </summary>
    public static class AnimateScrollViewer
    {
        /// <summary>
        /// Defaults to 0.0; WPF calls the change callback only when the new value differs from the
        /// old, so setting the same offset again does not scroll.
        /// </summary>
        public static readonly DependencyProperty CurrentVerticalOffsetProperty =
            DependencyProperty.RegisterAttached("CurrentVerticalOffset", typeof(double), typeof(AnimateScrollViewer),
                new PropertyMetadata(0.0, OnCurrentVerticalOffsetChanged));

        public static double GetCurrentVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(CurrentVerticalOffsetProperty);
        }

        public static void SetCurrentVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(CurrentVerticalOffsetProperty, value);
        }

        private static void OnCurrentVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On any other element the value is stored but nothing scrolls.
            if (d is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
            }
        }
    }
}
