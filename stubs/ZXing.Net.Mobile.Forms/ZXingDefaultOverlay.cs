// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay (the package is not served here): a
// grid laid over the scanner with a top text, a bottom text and a flash button that raises
// FlashButtonClicked.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty =
            BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty,
                propertyChanged: (b, o, n) => ShowText(((ZXingDefaultOverlay)b).top, (string)n));
        public static readonly BindableProperty BottomTextProperty =
            BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty,
                propertyChanged: (b, o, n) => ShowText(((ZXingDefaultOverlay)b).bottom, (string)n));
        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false,
                propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).flash.IsVisible = (bool)n);

        private readonly Label top;
        private readonly Label bottom;
        private readonly Button flash;

        public event EventHandler FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The middle row holds only the flash button here; ZXing.Net.Mobile's overlay also
            // dims the top and bottom rows and draws a red line across the middle as a scan guide.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            top = new Label { HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            Children.Add(top, 0, 0);

            flash = new Button
            {
                Text = "Flash",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            flash.Clicked += (s, e) => FlashButtonClicked?.Invoke(flash, e);
            Children.Add(flash, 0, 1);

            bottom = new Label { HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            Children.Add(bottom, 0, 2);
        }

        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }

        private static void ShowText(Label label, string text)
        {
            label.Text = text;
            label.IsVisible = !string.IsNullOrEmpty(text);
        }
    }
}
