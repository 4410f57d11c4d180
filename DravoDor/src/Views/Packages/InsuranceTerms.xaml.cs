/*
 * Shows a terms document in a web view and defines two plain data classes for pairs of package
 * items. The page constructor stores the terms type and URL on the view model it is given, uses
 * that model as its binding context, and loads the web view from the stored URL. Optional flags
 * hide the navigation bar or add a Cancel toolbar item that closes the modal page.
 */
using DravoDor.Controls;
using DravoDor.Models;
using DravoDor.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DravoDor.Views.Packages
{
    /// <summary>
    /// Holds two package items side by side; neither is set by the constructor, so both stay null
    /// until assigned.
    /// </summary>
    public class PackagesPair : BaseDataObject
    {
        public PackagesPair()
        {
        }

        public PackagesPairItem Item1 { get; set; }
        public PackagesPairItem Item2 { get; set; }
    }

    public class PackagesPairItem : BaseDataObject
    {
        public PackagesPairItem()
        {
        }

        public string id { get; set; }
        public string Unit { get; set; }
        public string BaseUnit { get; set; }
        public string ChargeMin { get; set; }
        public string PackageColorScheme { get; set; }
        public string PackageColorSchemeDark { get; set; }
        /// <summary>
        /// Defaults mark an item as selected and as holding a package unless the caller changes
        /// them.
        /// </summary>
        public bool PackageNotSelected { get; set; } = false;
        public bool hasPackage { get; set; } = true;
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InsuranceTerms : ContentPage
    {
        #region Attritubes
        AllPackagesViewModel vm;
        #endregion


        #region Constructors
        public InsuranceTerms(AllPackagesViewModel _vm, string strTitle, string strType, string strURL, bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            Title = strTitle;
            // The view model is shared with the caller, so the terms type and URL written next
            // stay visible to it.
            vm = _vm; BindingContext = vm;
            vm.TermsType = strType;
            vm.TermsURL = strURL;

            TermsWeb.Source = vm.TermsURL;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, showBar);
            }

            // Toolbar items show in the navigation bar, so Cancel is added only while the bar is
            // visible.
            if (showClose && showBar)
            {
                ToolbarItem item = new ToolbarItem { Text="Cancel",
                    Command=new Command(async () => {

                        // Pops the modal stack, so this fits only when the page was pushed
                        // modally.
                        await this.Navigation.PopModalAsync();
                    })
                };
                ToolbarItems.Add(item);

                // The close icon is set on every platform except iOS, where the item keeps its
                // text.
                if (Device.OS != TargetPlatform.iOS)
                item.Icon = "toolbar_close.png";
            }
        }
        #endregion
    }
}
