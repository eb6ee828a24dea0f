/*
 * Data shape tying a model name and key to a manufacturer through its integer id, plus four
 * identifier and description strings.
 */
namespace _valrevel.ModelsDirectory.Api.Client.Models
{
    public class OidModel
    {
        public int ManufacturerId { get; set; }
        public string FullModelKey { get; set; }
        public string ModelName { get; set; }
        public string SysObjectId { get; set; }
        public string SysDescription { get; set; }
        public string HrDeviceId { get; set; }
        public string HrDeviceDescription { get; set; }
    }
}
