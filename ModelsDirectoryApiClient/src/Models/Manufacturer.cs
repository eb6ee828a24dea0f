/*
 * Data shape for one manufacturer: an integer id and two names.
 */
namespace _valrevel.ModelsDirectory.Api.Client.Models
{
    public class Manufacturer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
    }
}
