/*
 * A toast that binds the change-view arguments and closes itself five seconds after it is created;
 * the timer is stopped before closing, so it fires only once.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Evritra.Voice.VoiceViewModel.Model;

namespace GlobalPresenter.Views
{
    public partial class CustomToastWindow : Window
    {
        public CustomToastWindow(ChangeViewEventArgs args)
        {
            InitializeComponent();
            DataContext = args;
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            timer.Tick += (s, e) => { timer.Stop(); Close(); };
            timer.Start();
        }
    }
}
