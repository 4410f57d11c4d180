/*
 * Holds a single string, PaymentNouce, as one result object.
 */
namespace DravoDor.Interface
{
	public class BTCardResult
	{
		public string PaymentNouce { get; set; }
	}
}
