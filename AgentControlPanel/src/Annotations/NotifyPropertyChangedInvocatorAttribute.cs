using System;

namespace Agent.ControlPanel.Annotations
{
    /// <summary>
    /// Marks the method that raises PropertyChanged, for code analysis tools; it has no effect at
    /// run time. Taken from JetBrains.Annotations like the enums beside it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
