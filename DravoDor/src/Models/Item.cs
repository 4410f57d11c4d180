/*
 * A plain item record with id, text and description strings.
 */
namespace DravoDor.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
