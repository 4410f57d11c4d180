// Stand-in for the Android view toolkit the head's renderers use (Mono.Android): views and view groups,
// text views, the layout inflater building views from the app's layout files, Html.FromHtml, colours and
// the web view. Plain: nothing is drawn; the phone stand-in reads the views' texts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public static class Html
    {
        /// <summary>The text a phone shows for the HTML: white space runs as one space, line breaks and
        /// the ends of blocks as new lines, tags dropped, entities decoded.</summary>
        public static ISpanned FromHtml(string source)
        {
            // Only plain text comes out; Android's Html.FromHtml also keeps the styling, such as
            // bold and links, as spans.
            var text = Regex.Replace(source, @"\s+", " ");
            text = Regex.Replace(text, @"\s*(<br\s*/?>|</(p|div|h\d|li)>)\s*", "\n", RegexOptions.IgnoreCase);
            return new Spanned(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
        }

        class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;

            public Spanned(string text) => this.text = text;

            public override string ToString() => text;
        }
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        readonly int argb;

        public Color(int argb) => this.argb = argb;

        public static Color White => new Color(-1);

        public int ToArgb() => argb;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) => Color = color;

        public Color Color { get; }
    }
}

namespace Android.Views
{
    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1
    }

    public sealed class MotionEvent
    {
        public MotionEvent(MotionEventActions action) => Action = action;

        public MotionEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public Drawable Background { get; set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>
        /// A view here never takes a touch; on Android the touch goes to the view's touch listener
        /// and OnTouchEvent, and a clickable view takes it.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => false;
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        internal override View FindViewTraversal(int id) =>
            base.FindViewTraversal(id) ?? children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);

        /// <summary>The touch goes to the children, topmost first, until one takes it.</summary>
        public override bool DispatchTouchEvent(MotionEvent e) => Enumerable.Reverse(children).Any(c => c.DispatchTouchEvent(e));

        /// <summary>No group here intercepts touches; the request goes up the parents, as on Android.</summary>
        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) =>
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
    }

    /// <summary>Builds the views a layout file of the app describes.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        public LayoutInflater(Context context) => this.context = context;

        public View Inflate(int resource, ViewGroup root)
        {
            var view = Create(context.Resources.GetLayout(resource));
            if (root == null)
                return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "TextView":
                    view = new TextView(context);
                    break;
                case "LinearLayout":
                    view = new LinearLayout(context)
                    {
                        Orientation = (string)element.Attribute(android + "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal
                    };
                    break;
                // Only TextView and LinearLayout are known here; Android's inflater builds any
                // view class a layout names.
                default:
                    throw new InvalidOperationException("Error inflating class " + element.Name.LocalName);
            }
            var id = (string)element.Attribute(android + "id");
            if (id != null)
                view.Id = context.Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", null);
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public enum BufferType
        {
            Normal,
            Spannable,
            Editable
        }

        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";
        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public void SetText(string text, BufferType type) => Text = text;

        /// <summary>
        /// A null text leaves Text null here, while Android's TextView shows an empty text for
        /// null.
        /// </summary>
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }
    }
}

namespace Android.Webkit
{
    /// <summary>
    /// A web view: loads a page over HTTP, following redirects, and keeps its address and the text a
    /// person would read on it.
    /// </summary>
    public class WebView : Views.View
    {
        public WebView(Context context) : base(context)
        {
        }

        public string Url { get; private set; }
        public string Text { get; private set; }

        /// <summary>Raised on the main thread with the address the page ended on.</summary>
        public event System.Action<string> PageFinished;

        /// <summary>
        /// Scripts on the page never run here, and the event is raised once the whole page is read,
        /// even when loading fails; Android's WebView has no such event and reports through its
        /// WebViewClient instead.
        /// </summary>
        public async void LoadUrl(string url)
        {
            Url = url;
            Text = "";
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                using (var response = await client.GetAsync(url))
                {
                    Url = response.RequestMessage.RequestUri.ToString();
                    Text = PlainText(await response.Content.ReadAsStringAsync());
                }
            }
            catch (System.Exception e)
            {
                Text = "Webpage not available: " + e.Message;
            }
            PageFinished?.Invoke(Url);
        }

        /// <summary>
        /// Takes the HTML alone, where Android's LoadData also takes the MIME type and encoding;
        /// the address becomes null.
        /// </summary>
        public void LoadData(string html)
        {
            Url = null;
            Text = PlainText(html);
            PageFinished?.Invoke(Url);
        }

        static string PlainText(string html)
        {
            html = System.Text.RegularExpressions.Regex.Replace(html ?? "", @"<(script|style|head)[^>]*>.*?</\1>", "", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            html = System.Text.RegularExpressions.Regex.Replace(html, @"<(br|p|div|h\d|li|tr)\b[^>]*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            html = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", ""));
            return System.Text.RegularExpressions.Regex.Replace(html, @"\s*\n\s*", "\n").Trim();
        }
    }
}
