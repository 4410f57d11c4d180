/*
 * Gives every L_Entry a white native background, set on the Android control once the base renderer
 * has created it in OnElementChanged.
 */
using Android.Content;
using Android.Graphics;
using DravoDor.Controls;
using DravoDor.Droid.Renderer;
using System;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(L_Entry), typeof(MyEntryRenderer))]
namespace DravoDor.Droid.Renderer
{
    public class MyEntryRenderer : EntryRenderer
    {
        [Obsolete]
        public MyEntryRenderer()
        {

        }
        public MyEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Control exists only after the base has built the native view; without this check the
            // call would throw.
            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.White);
            }
        }

        
    }
}
