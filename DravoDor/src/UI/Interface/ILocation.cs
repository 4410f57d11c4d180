/*
 * Declares a paired start and stop for location services.
 */
namespace DravoDor.UI.Interface
{
	public interface ILocation
	{
		void StartServices();
		void StopServices();
	}
}
