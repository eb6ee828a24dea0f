/*
 * Holds a single boolean flag, which is false when left unset.
 */
namespace _valrevel.ModelsDirectory.Api.Client.Models
{
    public class ManufacturersFilter
    {
        public bool AvailableForAgent { get; set; }
    }
}
