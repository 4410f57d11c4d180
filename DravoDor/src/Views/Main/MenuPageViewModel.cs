/*
 * Backs a side menu: it builds the list of menu entries, exposes account details read from the
 * shared settings, and opens screens from a tap command. The constructor registers message
 * handlers that update the current package, refresh the credit values and rebuild the menu with an
 * extra entry. These handlers close over the local menuItems collection, the same instance stored
 * in MenuItems, so they change the list the view is bound to. Each message is unsubscribed by name
 * before it is subscribed, so a new instance's handler takes the place of an earlier one rather
 * than adding to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.Controls;
using DravoDor.UI.Views.Issues;
using DravoDor.UI.Views.LinkCredit;
using DravoDor.ViewModels;
using DravoDor.Views.Login;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravoDor.Views.Main
{
    public class MenuPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept for ExecuteItemTap, which pushes modal pages on it; the same object is also handed
        /// to the base constructor.
        /// </summary>
        INavigation Navigation;

        public MenuPageViewModel(INavigation n) : base(n)
        {
            Navigation = n;
            // Unsubscribing first keeps a single handler for this message even when the view model
            // is built more than once.
            FormsToolkit.MessagingService.Current.Unsubscribe<MenuPageInfo>("ActivePackageUpdated");
            FormsToolkit.MessagingService.Current.Subscribe<MenuPageInfo>("ActivePackageUpdated", (s, info) =>
            {
                // The payload's ActivePackage goes straight into CurrentPackage, which raises
                // change notification for the bound label.
                CurrentPackage = info.ActivePackage;
            });

            FormsToolkit.MessagingService.Current.Unsubscribe("ElneTorCreditUpdated");
            FormsToolkit.MessagingService.Current.Subscribe("ElneTorCreditUpdated", (s) =>
            {
                // The assigned numbers are never shown, because both getters read Settings. A
                // fresh value makes SetProperty see a change and raise PropertyChanged, so
                // bindings re-read the getters and the ElneTorCredit setter recomputes
                // ShowElneTorCredit.
                ElneTorCredit = new Random().Next(10000).ToString();
                LinkCreditCaption = new Random().Next(60000).ToString();
            });

            // This local is captured by the handlers below, so they can clear and refill the very
            // collection the view shows.
            ObservableCollection<MasterPageItem> menuItems = new ObservableCollection<MasterPageItem>();

            // The base menu has ten entries in this order; the title strings are what the handlers
            // below search for.
            menuItems.Add(new MasterPageItem() { Title = "Home", IconSource = "Home.png" });
            menuItems.Add(new MasterPageItem() { Title = "Buy Package", IconSource = "HomeBuyPackage.png" });
            menuItems.Add(new MasterPageItem() { Title = "All Stations", IconSource = "HomeAllStation.png" });
            menuItems.Add(new MasterPageItem() { Title = "Link Privileges", IconSource = "HomeLinkPrivilege.png" });
            menuItems.Add(new MasterPageItem() { Title = "Package History", IconSource = "HomePackageHistory.png" });
            menuItems.Add(new MasterPageItem() { Title = "Ride History", IconSource = "HomeRideHistory.png" });
            menuItems.Add(new MasterPageItem() { Title = "My Profile", IconSource = "HomeProfile.png" });
            menuItems.Add(new MasterPageItem() { Title = "How It Works", IconSource = "HomeHowitwork.png" });
            menuItems.Add(new MasterPageItem() { Title = "Contact Us", IconSource = "HomeContactus.png" });
            menuItems.Add(new MasterPageItem() { Title = "Logout", IconSource = "HomeLogout.png" });

            MenuItems = menuItems;

            FormsToolkit.MessagingService.Current.Unsubscribe("EnableLinkCredit");
            FormsToolkit.MessagingService.Current.Subscribe("EnableLinkCredit", (s) =>
            {
                // The linear search by exact title means a repeated EnableLinkCredit message does
                // nothing once the entry is present.
                bool isExist = false;
                foreach (var item in MenuItems)
                {
                    if (item.Title == "My Link Credit")
                    {
                        isExist = true;
                        break;
                    }
                }

                if (!isExist)
                {
                    // menuItems is the same instance as MenuItems, so Clear and Add raise
                    // collection-changed events on the bound list. The rebuild always starts from
                    // the base entries, so it drops a "My Family Members" entry added earlier.
                    menuItems.Clear();
                    menuItems.Add(new MasterPageItem() { Title = "Home", IconSource = "Home.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Buy Package", IconSource = "HomeBuyPackage.png" });
                    // The credit entry goes third, just after Buy Package, and reuses the Buy
                    // Package icon.
                    menuItems.Add(new MasterPageItem() { Title = "My Link Credit", IconSource = "HomeBuyPackage.png" });
                    menuItems.Add(new MasterPageItem() { Title = "All Stations", IconSource = "HomeAllStation.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Link Privileges", IconSource = "HomeLinkPrivilege.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Package History", IconSource = "HomePackageHistory.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Ride History", IconSource = "HomeRideHistory.png" });
                    menuItems.Add(new MasterPageItem() { Title = "My Profile", IconSource = "HomeProfile.png" });
                    menuItems.Add(new MasterPageItem() { Title = "How It Works", IconSource = "HomeHowitwork.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Contact Us", IconSource = "HomeContactus.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Logout", IconSource = "HomeLogout.png" });

                    MenuItems = menuItems;
                }
            });

            FormsToolkit.MessagingService.Current.Unsubscribe("FamilyPackagePurchaseComplete");
            FormsToolkit.MessagingService.Current.Subscribe("FamilyPackagePurchaseComplete", (s) =>
            {
                // Same pattern as the link-credit handler, but it looks for the family entry
                // instead.
                bool isExist = false;
                foreach (var item in MenuItems)
                {
                    if (item.Title == "My Family Members")
                    {
                        isExist = true;
                        break;
                    }
                }

                if (!isExist)
                {
                    // This rebuild also starts from the base entries, so a "My Link Credit" entry
                    // added earlier is dropped here.
                    menuItems.Clear();
                    menuItems.Add(new MasterPageItem() { Title = "Home", IconSource = "Home.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Buy Package", IconSource = "HomeBuyPackage.png" });
                    menuItems.Add(new MasterPageItem() { Title = "My Family Members", IconSource = "HomeBuyPackage.png" });
                    menuItems.Add(new MasterPageItem() { Title = "All Stations", IconSource = "HomeAllStation.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Link Privileges", IconSource = "HomeLinkPrivilege.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Package History", IconSource = "HomePackageHistory.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Ride History", IconSource = "HomeRideHistory.png" });
                    menuItems.Add(new MasterPageItem() { Title = "My Profile", IconSource = "HomeProfile.png" });
                    menuItems.Add(new MasterPageItem() { Title = "How It Works", IconSource = "HomeHowitwork.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Contact Us", IconSource = "HomeContactus.png" });
                    menuItems.Add(new MasterPageItem() { Title = "Logout", IconSource = "HomeLogout.png" });

                    MenuItems = menuItems;
                }
            });
        }

        /// <summary>
        /// Stays null until the constructor assigns the built list.
        /// </summary>
        ObservableCollection<MasterPageItem> _MenuItems = null;

        public ObservableCollection<MasterPageItem> MenuItems
        {
            get => _MenuItems;
            set
            {
                SetProperty(ref _MenuItems, value);
            }
        }

        string _userimage = "";

        public string UserAccountImageURL
        {
            get
            {
                try
                {
                    // An empty value falls back to the default image path, which is the server URL
                    // followed by "/uploads/system/user_default.png".
                    if (_userimage == "")
                    {
                        return Helper.Settings.ServerUrl + "/uploads/system/user_default.png";
                    }
                    else
                    {
                        return _userimage;
                    }
                }
                catch (Exception)
                {
                    // Any exception while building the path gives an empty string rather than
                    // failing the binding.
                    return "";
                }


            }
        }

        public string AccountName
        {
            get
            {
                try
                {
                    // Both names are upper-cased and joined by one space, so "abc" and "de" give
                    // "ABC DE"; a null name or null settings throws and is caught, giving "".
                    return Helper.Settings.Current.FirstName.ToUpper() + " " + Helper.Settings.Current.LastName.ToUpper();
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public string AccountEmail
        {
            get
            {
                try
                {
                    // A failure reading settings is caught and shown as an empty string.
                    return Helper.Settings.Current.Email;
                }
                catch (Exception)
                {
                    return "";
                }

            }
        }

        /// <summary>
        /// In the code shown, only the ActivePackageUpdated handler sets this.
        /// </summary>
        string _CurrentPackage;

        public string CurrentPackage
        {
            get => _CurrentPackage;
            set
            {
                SetProperty(ref _CurrentPackage, value);
            }
        }

        string _ElneTorCredit;

        /// <summary>
        /// The setter stores assigned values here, but the getter never reads them; the assignment
        /// serves only to raise change notification.
        /// </summary>
        string _LinkCreditCaption = "";

        public string LinkCreditCaption
        {
            get
            {
                // Only "-1" and "0" mean no family plan; any other value, null included, produces
                // the family-plan caption.
                if (Helper.Settings.Current.FamilyPlan != "-1" && Helper.Settings.Current.FamilyPlan != "0")
                {
                    // Reading this getter also sets ShowElneTorCredit, so binding the caption can
                    // reveal the credit row.
                    if (Helper.Settings.Current.EnableLinkCredit == "1")
                        ShowElneTorCredit = true;
                    return "You are currently under family plan.";
                }
                return "";
            }
            set
            {
                SetProperty(ref _LinkCreditCaption, value);
            }
        }

        public string ElneTorCredit
        {
            // The text is built from TotalAccount on every read, so "12.50" gives "Link Credit RM
            // 12.50"; the stored backing field is not used.
            get => "Link Credit RM " + Helper.Settings.Current.TotalAccount;
            set
            {
                SetProperty(ref _ElneTorCredit, value);
                try
                {
                    // TotalAccount is parsed with the current culture: "12.50" shows the row only
                    // when EnableLinkCredit is "1" and otherwise leaves the flag unchanged, "0"
                    // hides it, and null or non-numeric text throws and hides it.
                    if (double.Parse(Helper.Settings.Current.TotalAccount) > 0)
                    {
                        if (Helper.Settings.Current.EnableLinkCredit == "1")
                            ShowElneTorCredit = true;
                    }
                    else
                    {
                        ShowElneTorCredit = false;
                    }
                }
                catch (Exception)
                {
                    ShowElneTorCredit = false;
                }
            }
        }

        /// <summary>
        /// Starts hidden; it can be turned on by the LinkCreditCaption getter or the ElneTorCredit
        /// setter.
        /// </summary>
        bool _ShowElneTorCredit = false;

        public bool ShowElneTorCredit
        {
            get => _ShowElneTorCredit;
            set
            {
                SetProperty(ref _ShowElneTorCredit, value);
            }
        }

        ICommand cmdItemTap;

        /// <summary>
        /// The command is created on first access and then reused; the parameter is cast with "as",
        /// so a non-string parameter becomes null and falls to the default case.
        /// </summary>
        public ICommand CommandItemTap => cmdItemTap ?? (cmdItemTap = new Command(async p => await ExecuteItemTap(p as string)));

        /// <summary>
        /// The parameter is matched by exact, case-sensitive string. Each screen opens modally
        /// inside a ElneTorNavigationPage, so it gets its own navigation bar.
        /// </summary>
        async Task<bool> ExecuteItemTap(string Action)
        {
            // A null or unknown action matches no case and opens nothing.
            switch (Action)
            {
                case "LinkCredit":
                    await Navigation.PushModalAsync(new ElneTorNavigationPage(new MyLinkCredit("My Link Credit", true, true)));
                    break;
                case "Login":
                    await Navigation.PushModalAsync(new ElneTorNavigationPage(new Login.Login("Login", true, true)));
                    break;

                case "Report":
                    await Navigation.PushModalAsync(new ElneTorNavigationPage(new NewReport("New Report", true, true)));
                    break;
                default: break;
            }

            // The result is true whatever the action was, including when nothing was opened.
            return true;
        }
    }

    /// <summary>
    /// Plain data for one menu row; the constructor fills only Title and IconSource, so TargetType
    /// stays null and Enable stays true for every entry built there.
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public bool Enable { get; set; } = true;
    }

    /// <summary>
    /// Payload of the ActivePackageUpdated message, read by the constructor's handler to set
    /// CurrentPackage.
    /// </summary>
    public class MenuPageInfo
    {
        public string ActivePackage { get; set; }
    }
}
