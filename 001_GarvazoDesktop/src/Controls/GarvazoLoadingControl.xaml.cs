using System.Windows.Controls;

namespace Garvazo.Desktop.Controls
{
    /// <summary>
    /// A spinner with a status line under it.
    /// </summary>
    public partial class GarvazoLoadingControl : UserControl
    {
        public GarvazoLoadingControl()
        {
            InitializeComponent();
        }

        public string Status
        {
            get => StatusText.Text;
            set => StatusText.Text = value;
        }
    }
}
