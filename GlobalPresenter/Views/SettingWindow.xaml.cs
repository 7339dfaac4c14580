/*
 * Setting window bound to the hub's setting view model. On opening it ticks the radio button for
 * the current panel theme. Each theme handler switches only when the theme actually differs, so
 * ticking the theme already in use neither reloads resources nor raises ThemeChanged.
 */
using System;
using System.Windows;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.ViewModel;

namespace GlobalPresenter.Views
{
    /// <summary>
    /// The panel theme is switched through ThemeManager; ThemeChanged lets the cards that name
    /// themed images follow.
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// Static, so a subscriber such as ViewHost's weather card stays attached across every
        /// window instance.
        /// </summary>
        public static event Action ThemeChanged;

        public SettingWindow(SettingViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            (ThemeManager.VoicePanelTheme == ThemeType.Dark ? DarkTheme : LightTheme).IsChecked = true;
        }

        private void OnLightTheme(object sender, RoutedEventArgs e)
        {
            if (ThemeManager.VoicePanelTheme != ThemeType.Light)
            {
                ThemeManager.ChangeVoicePanelToLightTheme();
                ThemeChanged?.Invoke();
            }
        }

        private void OnDarkTheme(object sender, RoutedEventArgs e)
        {
            if (ThemeManager.VoicePanelTheme != ThemeType.Dark)
            {
                ThemeManager.ChangeVoicePanelToDarkTheme();
                ThemeChanged?.Invoke();
            }
        }

        private void OnOOBE(object sender, RoutedEventArgs e)
        {
            // The window does not open the OOBE itself. The hub raises the request and ViewHost
            // opens or reuses the OOBE window.
            ViewModelManager.Instance.RaiseMainWindowEvent(MainWindowEventType.ShowOOBEFromSettings);
        }
    }
}
