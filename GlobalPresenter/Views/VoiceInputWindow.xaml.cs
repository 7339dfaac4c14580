using System;
using System.ComponentModel;
using System.Windows;
using Evritra.Voice.VoiceViewModel.ViewModel.VoiceInput;

namespace GlobalPresenter.Views
{
    /// <summary>
    /// The voice input window. It does not take the focus, so that the dictated text is pasted
    /// into the window the user was typing in. Its own close goes through the view model, which
    /// stops the dictation and answers with CloseViewEvent.
    /// </summary>
    public partial class VoiceInputWindow : Window
    {
        private readonly VoiceInputViewModel _viewModel;

        internal bool CloseAsked { get; set; }

        public VoiceInputWindow(VoiceInputViewModel viewModel)
        {
            InitializeComponent();
            // The view model finds its window by this name.
            Name = "VoiceInputWindow";
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        private void OnLanguageChosen(object sender, EventArgs e)
        {
            _viewModel.ChangeLanguageCommand.Execute(null);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!CloseAsked)
            {
                e.Cancel = true;
                _viewModel.CheckoutBeforeAssistantExit(this);
            }
        }
    }
}
