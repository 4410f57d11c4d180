/*
 * Adds the page's INavigation to the MvvmHelpers base view model; it stays null when omitted.
 */
using Xamarin.Forms;

namespace DravoDor.ViewModels
{
    public class BaseViewModel : MvvmHelpers.BaseViewModel
    {
        protected INavigation Navigation { get; }

        public BaseViewModel(INavigation navigation = null)
        {
            Navigation = navigation;
        }
    }
}
