/*
 * Has the same six string fields as OidModel but no manufacturer id.
 */
namespace _valrevel.ModelsDirectory.Api.Client.Models
{
    public class OidModelSaveRequest
    {
        public string ModelName { get; set; }
        public string FullModelKey { get; set; }
        public string SysObjectId { get; set; }
        public string SysDescription { get; set; }
        public string HrDeviceId { get; set; }
        public string HrDeviceDescription { get; set; }
    }
}
