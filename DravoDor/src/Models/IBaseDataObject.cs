/*
 * Requires each implementing data object to expose a settable string Id.
 */
namespace DravoDor.Models
{
    public interface IBaseDataObject
    {
        string Id { get; set; }
    }
}
