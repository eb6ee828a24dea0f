using System.Windows;

namespace Agent.ControlPanel
{
    /// <summary>
    /// The shared resources of the panel's views.
    /// </summary>
    public partial class WpfResources : ResourceDictionary
    {
        public WpfResources()
        {
            InitializeComponent();
        }
    }
}
