/*
 * Holds visual state group and state names as string constants, each group followed by its states:
 * error status (HasError, Ok) and visibility (Visible, Hidden).
 */
using System.Windows;

namespace Agent.ControlPanel.Controls
{
    /// <summary>
    /// 'VisualState Strings' collected in one place
    /// </summary>
    internal static class VisualStates
    {
        public const string GroupErrorStatus = "ErrorStatusStates";
        public const string StateHasError = "HasError";
        public const string StateOk = "Ok";

        public const string GroupVisibility = "VisibilityStates";
        public const string StateVisible = "Visible";
        public const string StateHidden = "Hidden";

    }
}
