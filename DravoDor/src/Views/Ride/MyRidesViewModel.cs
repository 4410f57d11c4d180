/*
 * Backs a ride-history screen by posting a chosen month and year, with the current EFID, to the
 * server's ride-list endpoint and exposing the returned rides in AllRides for binding. A second
 * request fills the same AllRides from a package id instead of a month. A third fetches a single
 * ride's info and route points into RideInfo and RideRouteDetail. All three requests share the
 * base IsBusy flag, so a call made while another is running returns false at once without sending
 * anything. ItemTap steps the month backward or forward, rebuilds SelectedDate and reloads the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.Helper;
using DravoDor.Models;
using DravoDor.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DravoDor.Views.Ride
{
    public class MyRidesViewModel : BaseViewModel
    {
        /// <summary>
        /// Sent as poid by ExecutePostPackageRideAsync, so it must be set before that command runs;
        /// with the empty default, an empty poid is posted.
        /// </summary>
        public string PackageId { get; set; } = "";
        /// <summary>
        /// SelectedYear and SelectedMonth start at the current date; ExecuteItemTap keeps the month
        /// within 1 to 12 and never moves past the current month.
        /// </summary>
        public int SelectedYear { get; set; } = DateTime.Now.Year;
        public int SelectedMonth { get; set; } = DateTime.Now.Month;
        public ObservableCollection<MyRideDetail> allRides = null;
        public RideInfo _rideInfo = null;
        public ObservableCollection<RideRouteDetail> _rideRouteDetail = null;


        public MyRidesViewModel(INavigation n) : base(n)
        {
            // The label uses the current culture's month name, so month 3 under an English culture
            // gives "March / " followed by the year.
            SelectedDate = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(SelectedMonth) + " / " + SelectedYear;
        }

        public ObservableCollection<MyRideDetail> AllRides
        {
            get { return allRides; }
            set
            {
                // Assigning through SetProperty lets bound views see the new list when a response
                // replaces it.
                SetProperty(ref allRides, value);
            }
        }
        public RideInfo RideInfo
        {
            get { return _rideInfo; }
            set
            {
                SetProperty(ref _rideInfo, value);
            }
        }
        public ObservableCollection<RideRouteDetail> RideRouteDetail
        {
            get { return _rideRouteDetail; }
            set
            {
                SetProperty(ref _rideRouteDetail, value);
            }
        }

        private MyRideDetail _CurrentRideDetail;
        public MyRideDetail CurrentRideDetail
        {
            get { return _CurrentRideDetail; }
            set
            {
                SetProperty(ref _CurrentRideDetail, value);
            }
        }
        private bool _ShowSelectedDate = true;
        public bool ShowSelectedDate
        {
            get { return _ShowSelectedDate; }
            set
            {
                SetProperty(ref _ShowSelectedDate, value);
            }
        }
        private string _SelectedDate = "";
        public string SelectedDate
        {
            get { return _SelectedDate; }
            set
            {
                SetProperty(ref _SelectedDate, value);
            }
        }
        ICommand loadPostCommand;
        /// <summary>
        /// The command is created on first access and then reused; its parameter is ignored, so
        /// force stays false.
        /// </summary>
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async f => await ExecutePostAsync()));
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            // Returning early here is what keeps the three requests from overlapping, since all of
            // them set and clear the same IsBusy.
            if (IsBusy) return false;
            try
            {
                IsBusy = true;

                using var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;
                await Task.Delay(200);
                // string.Format has no placeholders to fill here, so the URI is just ServerUrl
                // with the endpoint path appended.
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/rideList", ""));
                // The month is zero-padded to two digits, so month 7 gives "07" and month 11 stays
                // "11", making ym the year followed by two month digits.
                string strMonth = "0" + SelectedMonth;
                if (SelectedMonth >= 10) strMonth = SelectedMonth.ToString();
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + Settings.Current.EFID + "\",\"ym\":\"" + SelectedYear + strMonth + "\"}")
                });
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        var jsonData = JsonConvert.DeserializeObject<AllRideInfo>(content);
                        // Only a code of "0" replaces AllRides; any other code, a non-success
                        // status or an exception caught below leaves the previous list in place.
                        if (jsonData.code == "0")
                        {
                            AllRides = jsonData.resdata.list;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Clearing IsBusy in finally keeps a failed request from blocking every later one.
                IsBusy = false;
            }
            // True means a request was attempted, not that rides arrived; only the busy case
            // returns false.
            return true;
        }

        ICommand loadPostPackageRideCommand;
        public ICommand LoadPOSTPackageRideCommand => loadPostPackageRideCommand ?? (loadPostPackageRideCommand = new Command(async f => await ExecutePostPackageRideAsync()));
        /// <summary>
        /// Same flow as ExecutePostAsync, but the rides are selected by PackageId rather than by
        /// month, and the result overwrites the same AllRides.
        /// </summary>
        public async Task<bool> ExecutePostPackageRideAsync(bool force = false)
        {
            if (IsBusy) return false;
            try
            {
                IsBusy = true;

                using var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;
                await Task.Delay(200);
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/packageRidelist", ""));
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + Settings.Current.EFID + "\", \"poid\":\"" + PackageId + "\"}")
                });
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        var jsonData = JsonConvert.DeserializeObject<AllRideInfo>(content);
                        if (jsonData.code == "0")
                        {
                            // Because both list requests write AllRides, whichever finishes last
                            // decides what the view shows.
                            AllRides = jsonData.resdata.list;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsBusy = false;
            }
            return true;
        }


        ICommand loadRideRouteCommand;
        /// <summary>
        /// The command parameter is taken as the ride id; a non-string parameter becomes null,
        /// which then appears as an empty last path segment.
        /// </summary>
        public ICommand LoadRideRouteCommand => loadRideRouteCommand ?? (loadRideRouteCommand = new Command(async f => await ExecuteLoadRideRouteAsync(f as string)));
        public async Task<bool> ExecuteLoadRideRouteAsync(string RideId)
        {
            if (IsBusy) return false;
            try
            {
                IsBusy = true;

                using var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;
                await Task.Delay(200);
                // The route is requested by GET with no body, using the path
                // ServerUrl/public/ride/EFID/RideId.
                var uri = new Uri(string.Format(Settings.ServerUrl + "/public/ride/" + Settings.Current.EFID + "/" + RideId, ""));

                try
                {
                    var response = await client.GetAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        var jsonData = JsonConvert.DeserializeObject<RideRoute>(content);
                        // This endpoint reports success in an error field equal to "0"; info and
                        // route are then assigned together, so they stay from the same ride.
                        if (jsonData.error == "0")
                        {
                            RideInfo = jsonData.ride_info;
                            RideRouteDetail = jsonData.ride_route;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsBusy = false;
            }
            return true;
        }

        ICommand itemTap;
        /// <summary>
        /// The parameter selects the direction; only "Previous" and "Next" do anything, and any
        /// other string or null leaves the state unchanged.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async p => await ExecuteItemTap(p as string)));

        private async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "Previous":
                    {
                        SelectedMonth--;
                        // Stepping back from month 1 yields 0, which wraps to 12 of the previous
                        // year.
                        if (SelectedMonth <= 0)
                        {
                            SelectedMonth = 12;
                            SelectedYear--;
                        }
                        SelectedDate = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(SelectedMonth) + " / " + SelectedYear;
                        // If a request is still running, this reload is skipped by the IsBusy
                        // guard even though SelectedDate has already changed.
                        LoadPOSTCommand.Execute(false);
                    }
                    break;
                case "Next":
                    {
                        SelectedMonth++;
                        // Stepping forward from month 12 yields 13, which wraps to 1 of the next
                        // year.
                        if (SelectedMonth > 12)
                        {
                            SelectedMonth = 1;
                            SelectedYear++;
                        }
                        // Forward steps are clamped to the current month: when the current month
                        // is already selected, Next computes the following month, is pulled back
                        // to the current one, and simply reloads it.
                        if (SelectedYear > DateTime.Now.Year)
                        {
                            SelectedYear = DateTime.Now.Year;
                            SelectedMonth = DateTime.Now.Month;
                        }
                        else if (SelectedYear == DateTime.Now.Year)
                        {
                            if (SelectedMonth > DateTime.Now.Month) SelectedMonth = DateTime.Now.Month;
                        }
                        SelectedDate = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(SelectedMonth) + " / " + SelectedYear;
                        LoadPOSTCommand.Execute(false);
                    }
                    break;
            }

            // Always true, whether or not a reload actually ran.
            return true;
        }
    }
}
