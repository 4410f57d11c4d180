// Stand-in for Xamarin.Forms.Platform.Android's renderer bases: a renderer is an Android view group that
// is given its element (OnElementChanged), follows the element's property changes
// (OnElementPropertyChanged) and holds the native view that shows it (Control). The label, entry and web
// view renderers make their native views; the phone stand-in creates the renderers, as the platform does.
using System;
using System.ComponentModel;
using AContext = Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>What the platform knows of every renderer: its element, and how to give it one.</summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(AContext context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        [Obsolete("Give the renderer its context")]
        public LabelRenderer() : this(global::Android.App.Application.Context)
        {
        }

        public LabelRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new global::Android.Widget.TextView(Context));
            // Only Label.Text is copied; formatted text, colour and font are not shown by this
            // stub, unlike Xamarin.Forms' LabelRenderer.
            Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text changes reach the native view here; Xamarin.Forms' LabelRenderer also
            // follows formatted text, colour, font and alignment.
            if (e.PropertyName == Label.TextProperty.PropertyName)
                Control.Text = Element.Text;
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(AContext context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        [Obsolete("Give the renderer its context")]
        public EntryRenderer() : this(global::Android.App.Application.Context)
        {
        }

        public EntryRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Only the native control is made here: the entry's text, placeholder and later
            // changes are never copied to it, unlike Xamarin.Forms' EntryRenderer, which keeps
            // them in step.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new FormsEditText(Context));
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new global::Android.Webkit.WebView(Context));
                Control.PageFinished += url => ((IWebViewController)Element).SendNavigated(
                    new WebNavigatedEventArgs(WebNavigationEvent.NewPage, Element.Source, url, WebNavigationResult.Success));
            }
            if (e.NewElement != null)
                Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            if (Element.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url))
                Control.LoadUrl(url.Url);
            else if (Element.Source is HtmlWebViewSource html)
                Control.LoadData(html.Html);
        }
    }
}
