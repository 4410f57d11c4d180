/*
 * Replaces the renderer for every Xamarin.Forms WebView so that touches inside it are not taken
 * over by scrolling parents.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DravoDor.Droid.Renderer;
using Widget = Android.Webkit;

[assembly: ExportRenderer(typeof(WebView), typeof(MyWebViewRenderer))]
namespace DravoDor.Droid.Renderer
{
    internal class MyWebViewRenderer : WebViewRenderer
    {
        public MyWebViewRenderer(Context context) : base(context)
        {
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
        }

        public override bool DispatchTouchEvent(Android.Views.MotionEvent e)
        {
            // Sent on every dispatched event, telling the parent chain not to intercept, so an
            // enclosing scroll container cannot take swipes meant for the web content.
            this.Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }
}
