/*
 * A window that binds the appointment view model it is given; ViewHost creates it when that view
 * model asks to show and closes it when asked to hide.
 */
using System.Windows;
using Evritra.Voice.VoiceViewModel.ViewModel;

namespace GlobalPresenter.Views
{
    public partial class AppointmentWindow : Window
    {
        public AppointmentWindow(AppointmentViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
