/*
 * Shows a HtmlFormattedLabel's Text as rendered HTML. The string goes through Android's
 * Html.FromHtml, and the spanned result replaces whatever the base label renderer set. This
 * happens once when the element is attached and again on every property change, with null Text
 * shown as an empty string.
 */
using System;
using System.ComponentModel;
using Android.Text;
using Android.Widget;
using DravoDor.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using DravoDor.Droid.Renderer;

[assembly: ExportRenderer(typeof(HtmlFormattedLabel), typeof(HtmlFormattedLabelRenderer))]
namespace DravoDor.Droid.Renderer
{
    public class HtmlFormattedLabelRenderer : LabelRenderer
    {
        [Obsolete]
        public HtmlFormattedLabelRenderer()
        {

        }
        public HtmlFormattedLabelRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);


            var view = Element as HtmlFormattedLabel;
            if (view == null) return; 

            // A cap of 2000 lines keeps long HTML content from being cut short by a small
            // max-lines setting.
            Control.SetMaxLines(2000); 

            if (view.Text == null)
            {
                Control.SetText("", TextView.BufferType.Spannable); 
            }
            else
            {
                Control.SetText(Html.FromHtml(view.Text.ToString()), TextView.BufferType.Spannable);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs after the base, which may rewrite the native text when Text changes, so the
            // HTML version is set last. Any property change, not only Text, renders it again.
            base.OnElementPropertyChanged(sender, e);
            

            var view = Element as HtmlFormattedLabel;
            if (view == null) return; 

            if (view.Text == null)
            {
                Control.SetText("", TextView.BufferType.Spannable); 
            }
            else
            {
                ISpanned spanned = Html.FromHtml(view.Text.ToString());
                Control.SetText(spanned, TextView.BufferType.Spannable); 
            }
        }
    }
}
