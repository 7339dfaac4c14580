/*
 * A user control that only loads its markup.
 */
using System.Windows.Controls;

namespace GlobalPresenter.Views
{
    public partial class NotificationBar : UserControl
    {
        public NotificationBar()
        {
            InitializeComponent();
        }
    }
}
