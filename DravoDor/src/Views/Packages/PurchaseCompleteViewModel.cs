/*
 * Backs a purchase-complete screen: one cached command passes the tapped action string to a
 * handler that closes the current modal page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.ViewModels;
using Xamarin.Forms;

namespace DravoDor.Views.Packages
{
    public class PurchaseCompleteViewModel : BaseViewModel
    {
        private ICommand cmdItemTap;

        public PurchaseCompleteViewModel(INavigation navigation) : base(navigation)
        {
        }

        public ICommand ItemTap
        {
            // Created once on first read; a non-string parameter becomes null through the as cast.
            get => cmdItemTap ?? (cmdItemTap = new Command(
                       async (p) => await ExecuteItemTap(p as string)));
        }

        async Task<bool> ExecuteItemTap(string Action)
        {
            // Unmatched actions, null included, do nothing and still return true.
            switch (Action)
            {
                case "OK":
                    {
                        await Navigation.PopModalAsync();
                    }
                    break;

                case "Cancel":
                    {
                        await Navigation.PopModalAsync();
                    }
                    break;
            }


            return true;
        }
    }       
}
