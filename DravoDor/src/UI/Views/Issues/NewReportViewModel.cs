/*
 * Collects a bike issue report on a modal page and sends it to the server. Bound properties hold
 * the form fields, and the ItemTap command routes each button to one branch keyed by a string id.
 * Picking a photo stores it in file, and choosing an issue type sets intIssueType; SubmitReport
 * reads both to validate. SubmitReport uploads the photo first, when there is one, through
 * UploadImage and puts the returned URL in ReportImageURL. Only then does it run
 * LoadSubmitCommand, which posts the form-encoded report. IsBusy is shared by the upload, the
 * submit and the locate branch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.Models;
using DravoDor.ViewModels;
using DravoDor.UI.Models;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace DravoDor.UI.Views.Issues
{
   public class NewReportViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept so that a successful submit and the Cancel branch can pop this modal page.
        /// </summary>
        INavigation Navigation;
        public NewReportViewModel(INavigation n) : base(n)
        {
            Navigation = n;
        }

        /// <summary>
        /// Both the picker and the posted title come from this list. A selection is stored as an
        /// index into it, so reordering the entries changes which title an index maps to.
        /// </summary>
        string[] arrIssueType = { "Bike Lock Issue", "Missing Key", "Unable to Take/Return Bike", "Break Issue", "Station Issue", "Bike Missing", "Others" };

        public string ReportBikeNo
        {
            get {
                return _ReportBikeNo;
            }
            set {
                SetProperty(ref _ReportBikeNo, value);
            }
        }

        string _ReportBikeNo = "";

        /// <summary>
        /// Each of the four digit properties stores one character: the value with every "-"
        /// removed, then its last character. For example, "12-3" becomes "123" and stores "3",
        /// while "" or "-" stores "-". The value must not be null, because Replace is called on it
        /// directly.
        /// </summary>
        public string ReportBikeNo1
        {
            get
            {
                return _ReportBikeNo1;
            }
            set
            {
                string val = value;
                val = val.Replace("-", "");

                if (val != "")
                {
                    string lastchar = (val[val.Length - 1]).ToString() ?? "";
                    // Setting "*" first makes the field differ from the final character before the
                    // second call. Typing the same character again therefore still counts as a
                    // change.
                    SetProperty(ref _ReportBikeNo1, "*");
                    SetProperty(ref _ReportBikeNo1, lastchar);
                } else
                {
                    SetProperty(ref _ReportBikeNo1, "*");
                    SetProperty(ref _ReportBikeNo1, "-");
                }
            }
        }

        string _ReportBikeNo1 = "";

        /// <summary>
        /// Same rule as ReportBikeNo1: keep the last character after removing dashes, or store "-"
        /// when nothing is left.
        /// </summary>
        public string ReportBikeNo2
        {
            get
            {
                return _ReportBikeNo2;
            }
            set
            {

                string val = value;
                val = val.Replace("-", "");

                if (val != "")
                {
                    string lastchar = (val[val.Length - 1]).ToString() ?? "";
                    SetProperty(ref _ReportBikeNo2, "*");
                    SetProperty(ref _ReportBikeNo2, lastchar);
                }
                else
                {
                    SetProperty(ref _ReportBikeNo2, "*");
                    SetProperty(ref _ReportBikeNo2, "-");
                }
            }
        }

        string _ReportBikeNo2 = "";

        /// <summary>
        /// Same rule as ReportBikeNo1, applied to the third digit.
        /// </summary>
        public string ReportBikeNo3
        {
            get
            {
                return _ReportBikeNo3;
            }
            set
            {
                string val = value;
                val = val.Replace("-", "");

                if (val != "")
                {
                    string lastchar = (val[val.Length - 1]).ToString() ?? "";
                    SetProperty(ref _ReportBikeNo3, "*");
                    SetProperty(ref _ReportBikeNo3, lastchar);
                }
                else
                {
                    SetProperty(ref _ReportBikeNo3, "*");
                    SetProperty(ref _ReportBikeNo3, "-");
                }
            }
        }

        string _ReportBikeNo3 = "";

        /// <summary>
        /// Same rule as ReportBikeNo1, applied to the fourth digit.
        /// </summary>
        public string ReportBikeNo4
        {
            get
            {
                return _ReportBikeNo4;
            }
            set
            {

                string val = value;
                val = val.Replace("-", "");

                if (val != "")
                {
                    string lastchar = (val[val.Length - 1]).ToString() ?? "";
                    SetProperty(ref _ReportBikeNo4, "*");
                    SetProperty(ref _ReportBikeNo4, lastchar);
                }
                else
                {
                    SetProperty(ref _ReportBikeNo4, "*");
                    SetProperty(ref _ReportBikeNo4, "-");
                }
            }
        }

        string _ReportBikeNo4 = "";

        public string ReportDescription
        {
            get {
                return _ReportDescription;
            }
            set {
                SetProperty(ref _ReportDescription, value);
            }
        }

        string _ReportDescription = "";

        /// <summary>
        /// Preview of the chosen photo. RemoveImage sets it to null.
        /// </summary>
        public ImageSource ReportImage
        {
            get {
                return _ReportImage;
            }
            set {
                SetProperty(ref _ReportImage, value);
            }
        }

        ImageSource _ReportImage = "";

        public string ReportLocation
        {
            get {
                return _ReportLocation;
            }
            set {
                SetProperty(ref _ReportLocation, value);
            }
        }

        /// <summary>
        /// Starts with the saved address. LocateMe replaces it with the full address once the
        /// location service reports back.
        /// </summary>
        string _ReportLocation = Helper.Settings.Current.CurrentAddress;

        /// <summary>
        /// Set only by SubmitReport from the upload reply, and posted as imageURL. It stays "" when
        /// no photo is attached.
        /// </summary>
        public string ReportImageURL
        {
            get;
            set;
        } = "";

        /// <summary>
        /// ShowUpload and ShowImagePreview are always flipped together, so either the upload button
        /// or the preview is visible.
        /// </summary>
        public bool ShowUpload
        {
            get {
                return _ShowUpload;
            }
            set { 
                SetProperty(ref _ShowUpload, value);
            }
        }
        bool _ShowUpload = true;

        public bool ShowImagePreview
        {
            get
            {
                return _ShowImagePreview;
            }
            set
            {
                SetProperty(ref _ShowImagePreview, value);
            }
        }
        bool _ShowImagePreview = false;

        public string UserMobile
        {
            get
            {
                return _UserMobile;
            }
            set
            {
                SetProperty(ref _UserMobile, value);
            }
        }

        string _UserMobile = Helper.Settings.Current.Mobile;

        public string UserEmail
        {
            get
            {
                return _UserEmail;
            }
            set
            {
                SetProperty(ref _UserEmail, value);
            }
        }

        string _UserEmail = Helper.Settings.Current.Email;

        /// <summary>
        /// The getter ignores _IssueType and derives the text from intIssueType. It returns the
        /// prompt when the index is -1, and otherwise the matching arrIssueType entry. The setter
        /// only stores the value and raises the change notification.
        /// </summary>
        public string IssueType
        {
            get
            {
                if (intIssueType == -1) return "Please Select Issue Encountered";
                else { return arrIssueType[intIssueType]; }
            }
            set
            {
                SetProperty(ref _IssueType, value);
            }
        }
        string _IssueType = "";

        /// <summary>
        /// -1 means nothing has been chosen yet. SubmitReport refuses to post while it is -1.
        /// </summary>
        int intIssueType = -1;

        ICommand loadSubmitCommand;
        /// <summary>
        /// The command is created on first use and reused after that. Its parameter is ignored.
        /// </summary>
        public ICommand LoadSubmitCommand => loadSubmitCommand ?? (loadSubmitCommand = new Command(async (f) => await ExecuteSubmitAsync()));

        /// <summary>
        /// Posts the report and reports the outcome only through alerts. An HTTP status that is not
        /// a success code shows nothing at all.
        /// </summary>
        public async Task<bool> ExecuteSubmitAsync(bool force = false)
        {

            // Guards against a second tap while a submit is in flight. It returns false only in
            // this case; every other path returns true, including failures, which show an alert.
            if (IsBusy) return false;

            try
            {
                IsBusy = true;
                using var client = new HttpClient();
                // 256000 bytes. A larger reply makes the read throw, and the inner catch turns
                // that into an error alert.
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);

                // Format has no placeholder to fill here, so the URI is the server URL followed by
                // the path.
                var uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/public/report/new", string.Empty));

                // efid is also the path segment that UploadImage posts photos to.
                var efid = Helper.Settings.Current.EFID;

                // The coordinates use the invariant culture so the server always gets a dot as the
                // decimal separator. For example, 1.5 is sent as "1.5", not "1,5". The title is
                // the IssueType getter, which after validation is an arrIssueType entry.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("efid", efid),
		            new KeyValuePair<string, string>("email", UserEmail),
		            new KeyValuePair<string, string>("mobile", UserMobile),
		            new KeyValuePair<string, string>("location", ReportLocation ?? ""),
		            new KeyValuePair<string, string>("lat", Helper.Settings.Current.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? ""),
		            new KeyValuePair<string, string>("long", Helper.Settings.Current.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? ""),
		            new KeyValuePair<string, string>("bike", ReportBikeNo ?? ""),
		            new KeyValuePair<string, string>("title", IssueType ),
		            new KeyValuePair<string, string>("description", ReportDescription ?? ""),
		            new KeyValuePair<string, string>("imageURL", ReportImageURL )
		        });

                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        Reporting jsonData = JsonConvert.DeserializeObject<Reporting>(content);
                        // A reply whose error field is "0" counts as success. Only then does
                        // closing the alert pop the page.
                        if (jsonData.error == "0") // success
                        {
                            FormsToolkit.MessagingService.Current.SendMessage("message",
                            new FormsToolkit.MessagingServiceAlert()
                            {
                                Message = jsonData.message,
                                Cancel = "OK",
                                OnCompleted = async () => { 
                                    await Navigation.PopModalAsync();
                                },
                                Title = "Submit Report"
                            });
                        }
                        else
                        {
                            FormsToolkit.MessagingService.Current.SendMessage("message",
                            new FormsToolkit.MessagingServiceAlert()
                            {
                                Message = "Error Submitting Report: " + jsonData.message,
                                Cancel = "OK",
                                Title = "Submit Report"
                            });
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Failures to connect or to parse are shown here. The outer catch below
                    // swallows anything thrown while the request is being built.
                    FormsToolkit.MessagingService.Current.SendMessage("message",
                    new FormsToolkit.MessagingServiceAlert()
                    {
                        Message = "Error Submitting Report: " + ex.Message,
                        Cancel = "OK",
                        Title = "Submit Report"
                    });
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Always cleared, so a later tap can submit again.
                IsBusy = false;
            }

            return true;
        }

        /// <summary>
        /// Copies the stream into a byte array in 16 KB chunks until Read returns 0. For example, a
        /// 40000-byte stream read in full chunks takes 16384, 16384, then 7232 bytes. The input
        /// stream is not disposed here.
        /// </summary>
        public byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        ICommand itemTap;

        /// <summary>
        /// The command parameter is cast to a string id. A non-string parameter becomes null and
        /// matches no case.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async (p) =>
            await ExecuteItemTap(p as string)));

        /// <summary>
        /// Always returns true. Work started inside a branch, such as a choice callback or the
        /// submit command, can still be running when it returns.
        /// </summary>
        private async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "RemoveImage":

                    // Clearing file is what stops SubmitReport from uploading the removed photo.
                    ShowImagePreview = false;
                    ReportImage = null;
                    file = null;
                    ShowUpload = true;
                    break;

                case "LocateMe":

                    {
                        // Asks the location service to refresh. The address comes back later
                        // through the AddressChanged message.
                        FormsToolkit.MessagingService.Current.SendMessage("LocationServiceChanged");

                        // IsBusy stays true until AddressChanged arrives. A submit attempted
                        // during that time is turned away by the guard in ExecuteSubmitAsync.
                        IsBusy = true;
                        // Removes any earlier subscription so repeated taps do not stack handlers.
                        // The handler also unsubscribes itself, so each tap updates the location
                        // once.
                        FormsToolkit.MessagingService.Current.Unsubscribe("AddressChanged");

                        FormsToolkit.MessagingService.Current.Subscribe("AddressChanged", (s) =>
                        {
                            ReportLocation = Helper.Settings.Current.CurrentFullAddress;
                            IsBusy = false;
                            FormsToolkit.MessagingService.Current.Unsubscribe("AddressChanged");
                        });
                    }
                    break;

                case "Upload":
                    // The picker answers through OnCompleted, which runs after this branch has
                    // already returned.
                    FormsToolkit.MessagingService.Current.SendMessage("choice",
                        new FormsToolkit.MessagingServiceChoice()
                        {
                            Title = "Update My Photo",
                            Items = new string[] { "Pick From Gallery", "Camera" },
                            OnCompleted = async (result) =>
                            {
                                switch (result)
                                {
                                    case "Pick From Gallery":
                                        {

                                            // When picking is unsupported, the alert is shown and
                                            // the current photo and preview are left unchanged.
                                            if (!CrossMedia.Current.IsPickPhotoSupported)
                                            {
                                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                                                return;
                                            }

                                            file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                                            {
                                                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                                                CompressionQuality = 90,

                                            });

                                            // Null means the user cancelled. The previous photo,
                                            // if any, stays.
                                            if (file == null)
                                                return;

                                            // The bytes are copied once so the preview factory can
                                            // hand out a fresh MemoryStream each time the image is
                                            // loaded. file is kept as well, because SubmitReport
                                            // reopens its stream for the upload.
                                            byte[] data = ReadFully(file.GetStream());

                                            ReportImage = Xamarin.Forms.ImageSource.FromStream(() =>
                                            {
                                                return new MemoryStream(data);
                                            });

                                            ShowImagePreview = true;
                                            ShowUpload = false;
                                        }
                                        break;

                                    case "Camera":
                                        // The camera needs to be both present and supported.
                                        // Otherwise an alert is shown and nothing changes.
                                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                                        {
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                                            return;
                                        }

                                        // Photos are stored under the fixed directory and name, at
                                        // medium size with quality 90, matching the gallery
                                        // options.
                                        file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                                        {
                                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                                            Directory = "Sample",
                                            CompressionQuality = 90,
                                            Name = "test.jpg"
                                        });

                                        if (file == null)
                                            return;

                                        byte[] data1 = ReadFully(file.GetStream());

                                        ReportImage = Xamarin.Forms.ImageSource.FromStream(() =>
                                        {
                                            return new MemoryStream(data1);
                                        });

                                        ShowImagePreview = true;
                                        ShowUpload = false;
                                        break;

                                }
                            }
                        }
                    );
                    break;

                case "IssueType":
                    {

                        // OnCompleted receives the chosen text. A dismissed picker gives null or
                        // "", and the previous selection is kept.
                        FormsToolkit.MessagingService.Current.SendMessage("choice",
                        new FormsToolkit.MessagingServiceChoice()
                        {
                            Title = "Issue Type",
                            Items = arrIssueType,
                            OnCompleted = (resultState) =>
                            {
                                if (resultState != "" && resultState != null)
                                {
                                    int iCount = 0;
                                    // Looks up the index of the chosen text. A result that is not
                                    // in arrIssueType leaves intIssueType unchanged.
                                    foreach (string x in arrIssueType)
                                    {
                                        if (x == resultState)
                                        {
                                            // The index is set before IssueType, so the change
                                            // notification raised by the setter reads the new text
                                            // from the getter.
                                            intIssueType = iCount;
                                            IssueType = resultState;
                                            break;
                                        }
                                        iCount++;
                                    }
                                    
                                }
                            }
                        });

                    }
                    break;

                case "Cancel":
                    {
                        await Navigation.PopModalAsync();
                    }
                    break;

                case "SubmitReport":
                    {
                        // Fields are checked only against "". Required fields are checked first,
                        // then the issue type.
                        if(ReportLocation == "" || UserMobile == "" || UserEmail == ""){
                            FormsToolkit.MessagingService.Current.SendMessage("message",
                            new FormsToolkit.MessagingServiceAlert()
                            {
                                Message = "Please fill up all mandatory fields.",
                                Cancel = "OK",
                                Title = "Error"
                            });
                        } else if(intIssueType == -1) {
                            FormsToolkit.MessagingService.Current.SendMessage("message",
                            new FormsToolkit.MessagingServiceAlert()
                            {
                                Message = "Please select issue encountered.",
                                Cancel = "OK",
                                Title = "Error"
                            });
                        } else { 
                            
                            if (file != null)
                            {
                                // The photo is uploaded before the report is posted, because the
                                // report carries the URL returned by the upload.
                                using (var stream = file.GetStream())
                                    ReportImageURL = await UploadImage(stream);
                                // UploadImage returns "" for every failure. break leaves the
                                // switch without posting the report.
                                if(ReportImageURL == "")
                                {
                                    FormsToolkit.MessagingService.Current.SendMessage("message",
                                    new FormsToolkit.MessagingServiceAlert()
                                    {
                                        Message = "Error Upload Image",
                                        Cancel = "OK",
                                        Title = "Error"
                                    });
                                    break;
                                }
                            }

                            // UploadImage has already cleared IsBusy in its finally block, so the
                            // busy guard in ExecuteSubmitAsync lets this run. The command is not
                            // awaited.
                            LoadSubmitCommand.Execute("");
                        }
                       
                    }
                    break;
            }

            return true;

        }

        /// <summary>
        /// Set by the gallery and camera branches, cleared by RemoveImage, and read by
        /// SubmitReport.
        /// </summary>
        MediaFile file { get; set; }

        /// <summary>
        /// Sends the photo as multipart form data under the field "uploads" with a fixed file name.
        /// It returns the reply's image value when error is "0", and "" on any other reply status,
        /// error value or exception.
        /// </summary>
        private async Task<string> UploadImage(Stream imageStream)
        {
            try
            {
                IsBusy = true;
                byte[] data = ReadFully(imageStream);

                using var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);

                // The photo URL is built from the same EFID that ExecuteSubmitAsync posts as efid.
                var uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/public/report/" + Helper.Settings.Current.EFID +  "/photos", string.Empty));

                using var content = new MultipartFormDataContent();
                var baContent = new ByteArrayContent(data);
                content.Add(baContent, "uploads", "filename.png");

                try
                {

                    var response = await client.PostAsync(uri, content);
                    if (response.IsSuccessStatusCode)
                    {

                        var responsecontent = await response.Content.ReadAsStringAsync();

                        UploadResponse uploadReply = JsonConvert.DeserializeObject<UploadResponse>(responsecontent);

                        if (uploadReply.error == "0") // success
                        {
                            return uploadReply.image;
                        }
                        else {
                            return "";                           
                        }

                    }

                }
                catch (Exception)
                {
                }

            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                // This runs on every path, including success, before the caller goes on to submit.
                IsBusy = false;
            }
            return "";
        }
    }

    /// <summary>
    /// Shape of the JSON reply from the photo upload. error "0" marks success, and image is the URL
    /// that SubmitReport stores in ReportImageURL.
    /// </summary>
    class UploadResponse : BaseDataObject
    {
        public string error { get; set; }
        public string message { get; set; }
        public string image { get; set; }
    }


}
