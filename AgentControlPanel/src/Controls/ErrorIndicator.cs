using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Agent.ControlPanel.Controls
{
    /// <summary>
    /// The ErrorIndicator uses visual state manager transitions to provide a visible
    /// indication of the error.
    /// </summary>
    [TemplateVisualState(Name = "Ok", GroupName = "ErrorStatusStates")]
    [TemplateVisualState(Name = "HasError", GroupName = "ErrorStatusStates")]
    [TemplateVisualState(Name = "Visible", GroupName = "VisibilityStates")]
    [TemplateVisualState(Name = "Hidden", GroupName = "VisibilityStates")]
    [StyleTypedProperty(Property = "OverlayStyle", StyleTargetType = typeof(Rectangle))]
    public class ErrorIndicator : ContentControl
    {
        /// <summary>
        /// Identifies the HasError dependency property.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(ErrorIndicator),
            new PropertyMetadata(false, OnHasErrorChanged));

        /// <summary>
        /// Identifies the ErrorContent dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorContentProperty =
            DependencyProperty.Register("ErrorContent", typeof(object), typeof(ErrorIndicator),
            new PropertyMetadata(null));

        /// <summary>
        /// Identifies the ErrorContentTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorContentTemplateProperty =
            DependencyProperty.Register("ErrorContentTemplate", typeof(DataTemplate), typeof(ErrorIndicator),
            new PropertyMetadata(null));

        /// <summary>
        /// Identifies the OverlayStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayStyleProperty =
            DependencyProperty.Register("OverlayStyle", typeof(Style), typeof(ErrorIndicator),
            new PropertyMetadata(null));

        /// <summary>
        /// Initializes static members of the <see cref="ErrorIndicator"/> class.
        /// </summary>
        static ErrorIndicator()
        {
            // Without this override, WPF would use the ContentControl default style, and the
            // template defining the error and visibility states would never be found.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ErrorIndicator), new FrameworkPropertyMetadata(typeof(ErrorIndicator)));
        }

        /// <summary>
        /// Builds the visual tree for the <see cref="ErrorIndicator"/> 
        /// control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Put the template in the current state without animation. If HasError was set before
            // the template existed, that earlier state change had nothing to act on, so this call
            // brings the new template in line.
            ChangeVisualState(false);
        }

        /// <summary>
        /// This is a plain property, so setting it does not change the visuals until
        /// ChangeVisualState runs.
        /// </summary>
        protected bool IsContentVisible { get; set; }

        /// <summary>
        /// Gets/sets whether the control has an error
        /// </summary>
        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the value of HasError actually changes. Setting it to its
        /// current value does nothing.
        /// </summary>
        private static void OnHasErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ErrorIndicator)d).OnHasErrorChanged(e);
        }

        protected virtual void OnHasErrorChanged(DependencyPropertyChangedEventArgs e)
        {
            // The content is shown exactly while an error is present.
            if (HasError)
            {
                IsContentVisible = true;
            }
            else
            {
                IsContentVisible = false;
            }
            // Transitions are used so that runtime changes animate, unlike the first state set
            // when the template is applied.
            ChangeVisualState(true);
        }

        /// <summary>
        /// Gets/sets the content to display for the error.
        /// </summary>
        public object ErrorContent
        {
            get { return GetValue(ErrorContentProperty); }
            set { SetValue(ErrorContentProperty, value); }
        }

        /// <summary>
        /// Gets/sets the DataTemplate used to display the error content.
        /// </summary>
        public DataTemplate ErrorContentTemplate
        {
            get { return (DataTemplate)GetValue(ErrorContentTemplateProperty); }
            set { SetValue(ErrorContentTemplateProperty, value); }
        }

        /// <summary>
        /// Gets/sets the style of the Rectangle that is used as an overlay to indicate
        /// to the user that the control has an error.
        /// </summary>
        public Style OverlayStyle
        {
            get { return (Style)GetValue(OverlayStyleProperty); }
            set { SetValue(OverlayStyleProperty, value); }
        }

        protected virtual void ChangeVisualState(bool useTransitions)
        {
            // The two state groups are independent, so each needs its own call. Ok/HasError
            // follows HasError, and Visible/Hidden follows IsContentVisible.
            VisualStateManager.GoToState(this, HasError ? "HasError" : "Ok", useTransitions);
            VisualStateManager.GoToState(this, IsContentVisible ? "Visible" : "Hidden", useTransitions);
        }
    }
}
