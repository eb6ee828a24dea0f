using System.Windows;

namespace Agent.ControlPanel.ViewModels
{
    /// <summary>
    /// Being a Freezable, it picks up the inherited DataContext in resources, so elements outside
    /// the visual tree can bind through Data.
    /// </summary>
    public class BindingProxy : Freezable
    {
        // Using a DependencyProperty as the backing store for Data.
        // This enables animation, styling, binding, etc.   
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
