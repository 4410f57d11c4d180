/*
 * Carries a report's bike number, location, photo URL and description, plus error and message
 * strings, all as text.
 */
namespace DravoDor.UI.Models
{
    public class Reporting : DravoDor.Models.BaseDataObject
    {
        public string error { get; set; }
        public string message { get; set; }

        public string BikeNo { get; set; }
        public string Location { get; set; }
        public string PhotoURL { get; set; }
        public string Description { get; set; }
    }
}
