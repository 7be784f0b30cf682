using System.Windows.Controls;

namespace DriveMaster
{
    /// <summary>
    /// Overlay shown over a window while it waits: a running bar with the text "Loading..." (Text), or a
    /// message of the caller's own (_T).
    /// </summary>
    public partial class LoadingDialog : UserControl
    {
        /// <summary>
        /// How many waits are open; the callers hide the overlay when it drops to 0.
        /// </summary>
        public int Count { get; set; }

        public LoadingDialog()
        {
            InitializeComponent();
        }
    }
}
