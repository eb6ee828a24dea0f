/*
 * Holds one boolean flag, which stays false unless it is set.
 */
namespace _valrevel.ModelsDirectory.Api.Client.Models {
    public class ManufacturersFilter {
        public bool AvailableForAgent { get; set; }
    }
}
