/*
 * Page code-behind that loads its compiled XAML, then binds it to a view model given this page's
 * navigation.
 */
using DravoDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Packages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseComplete : ContentPage
    {
		PurchaseCompleteViewModel vm = null;
		public PurchaseComplete()
		{
			InitializeComponent();
			// One view model instance serves as the binding context and is also kept in the vm
			// field.
			BindingContext= vm = new PurchaseCompleteViewModel(Navigation);
		}
	}
}
