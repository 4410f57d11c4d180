/*
 * Declares device actions for email, calls, calendar entries, maps, social links and rating, each
 * taking plain strings.
 */
namespace DravoDor.UI.Interface
{
	public interface IAction
	{
		void Email(string EmailAddress, string Title, string Body);
		void Call(string Number);
		void AddCalendar(string Title, string Descrption, string Data, string Time);
		void OpenMap(string Name, string Longitude, string Latitude);
		void OpenSocial(string Social, string URL);
		void RateUs();
	}
}
