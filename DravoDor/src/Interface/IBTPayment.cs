/*
 * Declares one operation that starts a drop-in flow from a token.
 */
namespace DravoDor.Interface
{
	public interface IBTPayment
	{
		void StartDropIn(string Token);
	}
}
