using System.Windows;
using Evritra.Voice.VoiceViewModel.ViewModel.AudioTranslation;

namespace GlobalPresenter.Views
{
    public partial class AudioTranslationWindow : Window
    {
        public AudioTranslationWindow(AudioTranslationViewModel viewModel)
        {
            InitializeComponent();
            // The view model never loads its language lists itself, as the translator's does.
            viewModel.ConfigInstance.Initial();
            DataContext = viewModel;
        }
    }
}
