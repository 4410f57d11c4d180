/*
 * Displays a terms web page bound to a shared packages view model: the constructor stores the
 * terms type and address on that view model and points the web view at the address. Flags can hide
 * the navigation bar or add a toolbar Cancel that pops the modal page.
 */
using System;
using DravoDor.Services;
using DravoDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Packages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Terms : ContentPage
    {
        AllPackagesViewModel vm;
        
        public Terms (AllPackagesViewModel _vm, string strTitle, string strType, string strURL, bool showBar = true, bool showClose = false)
        {
            InitializeComponent ();

            Title = strTitle;

            vm = _vm;
            BindingContext = vm;
            vm.TermsType = strType;
            vm.TermsURL = strURL;
            TermsWeb.Source = vm.TermsURL;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // Cancel is added only when the bar is visible, because the toolbar items show on that
            // bar.
            if (showClose && showBar)
            {
                ToolbarItem closeItem = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () =>
                    {
                        await Navigation.PopModalAsync();
                    })
                };

                this.ToolbarItems.Add(closeItem);

                if (Device.OS == TargetPlatform.iOS)
                {
                    // nothing - cancel shows instead  
                }
                else
                {
                    // Only non-iOS platforms get an icon; iOS shows the Cancel text instead.
                    closeItem.Icon = "toolbar_close.png";
                }
            }

        }

        protected override void OnAppearing()
        {
            vm.PropertyChanged += Vm_PropertyChanged;

            base.OnAppearing();
        }

        void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TermsURL")
            {
                
            }
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing so handlers don't pile up on the shared
            // view model across repeated appearances.
            vm.PropertyChanged -= Vm_PropertyChanged;

            base.OnDisappearing();
        }
    }
}
