/*
 * Android side of the IAction service: each method builds an intent, usually around a URI made by
 * Uri, and hands it to Start, which launches it from the current MainActivity. The assembly
 * attribute registers the class, so DependencyService.Get<IAction>() in shared view models
 * resolves to it.
 */
using System;
using System.Globalization;
using Android.Content;
using DravoDor.UI.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(DravoDor.Droid.Services.ActionService))]

namespace DravoDor.Droid.Services
{
    /// <summary>
    /// Hands each action to the phone's apps through an intent.
    /// </summary>
    public class ActionService : IAction
    {
        /// <summary>
        /// Throws when no installed app accepts the intent; none of the callers in this document
        /// catch it.
        /// </summary>
        static void Start(Intent intent) => MainActivity.Current.StartActivity(intent);

        static Android.Net.Uri Uri(string text) => Android.Net.Uri.Parse(text);

        public void Email(string EmailAddress, string Title, string Body) =>
            Start(new Intent(Intent.ActionSendto, Uri("mailto:" + EmailAddress)).PutExtra(Intent.ExtraSubject, Title).PutExtra(Intent.ExtraText, Body));

        public void Call(string Number) => Start(new Intent(Intent.ActionDial, Uri("tel:" + Number)));

        /// <summary>
        /// Data is the date and Time the time of day, in any form DateTime reads (e.g. "2024-05-01", "14:30").
        /// </summary>
        public void AddCalendar(string Title, string Descrption, string Data, string Time) =>
            Start(new Intent(Intent.ActionInsert, Uri("content://com.android.calendar/events")).PutExtra("title", Title)
                .PutExtra("description", Descrption)
                .PutExtra("beginTime", DateTimeOffset.Parse(Data + " " + Time, CultureInfo.InvariantCulture).ToUnixTimeMilliseconds()));

        /// <summary>
        /// Latitude comes first in both parts of the geo URI, though the parameters list Longitude
        /// first; e.g. Name "Dock", Longitude "101.7", Latitude "3.1" gives
        /// "geo:3.1,101.7?q=3.1,101.7(Dock)".
        /// </summary>
        public void OpenMap(string Name, string Longitude, string Latitude) =>
            Start(new Intent(Intent.ActionView, Uri("geo:" + Latitude + "," + Longitude + "?q=" + Latitude + "," + Longitude + "(" + Name + ")")));

        public void OpenSocial(string Social, string URL) => Start(new Intent(Intent.ActionView, Uri(URL)));

        public void RateUs() => Start(new Intent(Intent.ActionView, Uri("market://details?id=" + MainActivity.Current.PackageName)));
    }
}
