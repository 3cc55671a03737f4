using System.Windows;

namespace NetworkAvailabilityChecker
{
    /// <summary>
    /// Interaction logic for NetworkCheckerView.xaml
    /// </summary>
    public partial class NetworkCheckerView : Window
    {
        public NetworkCheckerView()
        {
            InitializeComponent();
        }
    }
}
