using System.Windows;
using Evritra.Voice.VoiceViewModel.ViewModel.AudioTranslation;

namespace GlobalPresenter.Views
{
    public partial class AudioTranslationWindow : Window
    {
        public AudioTranslationWindow(AudioTranslationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
