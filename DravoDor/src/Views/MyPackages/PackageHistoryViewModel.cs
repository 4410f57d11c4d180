/*
 * Loads the member's package list from the server with a form-encoded POST and exposes it as a
 * bindable collection. LoadPOSTCommand runs ExecutePostAsync, which uses the base class's IsBusy
 * flag to refuse overlapping loads. A successful reply with code "0" replaces AllPackages through
 * SetProperty, so bound views get a change notification.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using DravoDor.Models;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using DravoDor.Helper;
using System.Collections.ObjectModel;

namespace DravoDor.Views.MyPackages
{
    public class PackageHistoryViewModel : DravoDor.ViewModels.BaseViewModel
    {

        ICommand loadPostCommand;
        /// <summary>
        /// Backing field for CanBuyPackage, starting as true.
        /// </summary>
        bool _CanBuyPackage = true;
        /// <summary>
        /// Stays null until a load succeeds, so bound views see no list before then.
        /// </summary>
        public ObservableCollection<DravoDor.Models.PackageDetail> allPackages = null;

        public PackageHistoryViewModel(INavigation n) : base(n)
        {
            if (Helper.Settings.Current.Poid == "" || Helper.Settings.Current.Poid == null) {

                this.CanBuyPackage = true;
            } else
            {
                
            }

            this.CanBuyPackage = false;
          

        }



        public bool CanBuyPackage
        {
            get
            {
                return _CanBuyPackage;
            }
            set
            {
                SetProperty(ref _CanBuyPackage, value, "CanBuyPackage");
            }
        }

        public ObservableCollection<DravoDor.Models.PackageDetail> AllPackages
        {
            get { return allPackages; }
            set
            {
                this.SetProperty(ref allPackages, value, "AllPackages");
            }
        }

        public ICommand LoadPOSTCommand
        {
            // The command is created once on first access; its parameter is ignored and it always
            // passes false for force.
            get => loadPostCommand ?? (loadPostCommand = new Command(async (f) => await ExecutePostAsync(false)));
        }


        /// <summary>
        /// Returns false only when a load is already running, and true otherwise, even when the
        /// request or parsing fails; force is not read here.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {

            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                using HttpClient client = new HttpClient();
                // A response larger than 256000 bytes makes the read throw; the catch below
                // handles it and AllPackages stays unchanged.
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);

                //Http Call
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/packageList", string.Empty));
                // reqdata is a JSON object holding the efid from settings, built by string
                // concatenation.
                var contentPost = new FormUrlEncodedContent(new[]
              {
                new KeyValuePair<string, string>("pid", "YOUR_PID"),
                new KeyValuePair<string, string>("pid2","YOUR_PID"),
                new KeyValuePair<string, string>("sign", "111"),
                new KeyValuePair<string, string>("opentime", "1476253810"),
                new KeyValuePair<string, string>("reqdata","{\"efid\":\"" + Helper.Settings.Current.EFID + "\"}")
            });
                try
                {
                    var response = await client.PostAsync(uri, contentPost);

                    if (response.IsSuccessStatusCode)
                    {

                        //Success call json response
                        var content = await response.Content.ReadAsStringAsync();


                        var jsonData = JsonConvert.DeserializeObject<AllPackageInfo>(content);
                        // Any other code leaves the previous list in place.
                        if (jsonData.code == "0")
                        {
                            this.AllPackages = jsonData.resdata.list;
                        }
                    }
                }
                catch (Exception e)
                {
                    //Exception
                }
            }
            catch (Exception e)
            {
                //Exception
            }
            finally
            {
                // Runs on every exit path, so a failed load does not block later calls.
                IsBusy = false;
            }

            return true;
        }
    }




}
