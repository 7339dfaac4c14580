using System;
using System.ComponentModel;
using System.Windows;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.ViewModel.Translator;

namespace GlobalPresenter.Views
{
    /// <summary>
    /// The translator's window. Its own close asks the view model to end the session; the view
    /// model answers with CloseViewEvent, upon which ViewHost closes it for good.
    /// </summary>
    public partial class TranslatorMainWindow : Window
    {
        private readonly TranslateViewModel _viewModel;

        /// <summary>
        /// Set by ViewHost when the view model asked to close: the window then closes without asking.
        /// </summary>
        internal bool CloseAsked { get; set; }

        public TranslatorMainWindow(TranslateViewModel viewModel)
        {
            InitializeComponent();
            // The view model finds its window by this name.
            Name = "TranslatorMainWindow";
            _viewModel = viewModel;
            DisplayMode.ItemsSource = Enum.GetValues(typeof(TranslateDisplayMode));
            DataContext = viewModel;
            ShowDisplayMode(viewModel.DisplayTextMode);
            viewModel.DisplayTypeChangedEvent += ShowDisplayMode;
            Closed += (s, e) => viewModel.DisplayTypeChangedEvent -= ShowDisplayMode;
        }

        private void ShowDisplayMode(TranslateDisplayMode mode)
        {
            Resources["SourceVisibility"] = mode == TranslateDisplayMode.Single_Target ? Visibility.Collapsed : Visibility.Visible;
            Resources["TargetVisibility"] = mode == TranslateDisplayMode.Single_Source ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnLanguageChosen(object sender, EventArgs e)
        {
            _viewModel.ChangeLanguageCommand.Execute(null);
        }

        private void OnAudioFile(object sender, RoutedEventArgs e)
        {
            ViewModelManager.Instance.ChangeViewEvent?.Invoke(new ChangeViewEventArgs { FromView = ViewType.Translator, ToView = ViewType.AudioTranslation });
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!CloseAsked)
            {
                e.Cancel = true;
                _viewModel.EndCurrentTranslateSessionPrompt(this, true);
            }
        }
    }
}
