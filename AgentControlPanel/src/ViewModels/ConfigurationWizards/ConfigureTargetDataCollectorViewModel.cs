using Agent.ControlPanel.Infrastructure;
using Agent.ControlPanel.Services;
using System.Threading.Tasks;

namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    public enum DataCollectorType
    {
        /// <summary>
        /// Normal is 0 and so the default value.
        /// </summary>
        Normal,
        Usb
    }

    public interface IDataCollectorProvider
    {
        /// <summary>
        /// Represents if this interface has all its input set.
        /// E.g. Select things, entered passwords, connected usb devices.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Call this method to get information about the exact Data Collector the user wants to use.
        /// </summary>
        /// <returns></returns>
        Task<ChooseTargetDataCollectorResult> GetTargetDataCollector();
    }

    public enum CustomerCreationResult
    {
        /// <summary>
        /// Cancelled is 0, the default value.
        /// </summary>
        Cancelled,
        Success,
        /// <summary>
        /// Kept apart from Success so callers can tell an existing customer from a newly created
        /// one.
        /// </summary>
        CustomerAlreadyExisted
    }

    public enum InternetConnectionFailedResult
    {
        Retry,
        Cancel
    }
}
