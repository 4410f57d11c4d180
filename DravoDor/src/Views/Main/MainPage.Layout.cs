/*
 * Builds the home page in code. A map fills all three rows of the main grid, with the locate
 * button, the logged-in or login panel, the layer toggles, the tutorial, the advertisement and the
 * menu laid over it. Visibility and text come from bindings to the page's view model, and every
 * tap reaches its ItemTap command with a string naming the action.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using FormsToolkit;
using DravoDor.Controls;
using DravoDor.Views.Login;
using Newtonsoft.Json;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DravoDor.Views.Main
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Each value names the font file and, after #, the family inside it, which is the form
        /// Android expects.
        /// </summary>
        private const string BoldFont = "Wavehaus-128Bold.otf#Wavehaus-128Bold";
        private const string LightFont = "Wavehaus-42Light.otf#Wavehaus-42Light";
        private const string BookFont = "Wavehaus-66Book.otf#Wavehaus-66Book";

        private CustomMap customMap;
        private StackLayout pnlActionInfo;
        private StackLayout pnlCheckbox;
        private CheckBox chkStation;
        private CheckBox chkLP;
        private CarouselViewControl AllResults;
        private BorderView btnMenu;

        private static string AndroidFont(string font)
        {
            // Outside Android this returns null, so the label keeps the platform default font
            // family.
            return Device.RuntimePlatform == Device.Android ? font : null;
        }

        private static Font ParseFont(string value)
        {
            // Takes strings such as "Bold, 16" (attributes, size); a string that won't parse
            // throws here while the page is being built.
            return (Font)new FontTypeConverter().ConvertFromInvariantString(value);
        }

        private static TapGestureRecognizer CreateTap(string parameter)
        {
            var tap = new TapGestureRecognizer { CommandParameter = parameter };
            // Every tap binds to the same ItemTap command, and the parameter string tells the
            // actions apart.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "ItemTap");
            return tap;
        }

        private static void SetTouch(View view, string parameter, Color color)
        {
            view.SetBinding(Commands.TapProperty, "ItemTap");
            view.SetValue(Commands.TapParameterProperty, parameter);
            // This is the touch feedback color XamEffects shows while the view is pressed.
            view.SetValue(TouchEffect.ColorProperty, color);
        }

        /// <summary>
        /// Later children of mainGrid draw over earlier ones, so the map is added first and the
        /// overlays, ad, tutorial and menu last; likewise, the busy overlay comes after
        /// pnlActionInfo so that it covers it.
        /// </summary>
        private void InitializeComponent()
        {
            var darkText = Color.FromHex("#222222");
            var accent = Color.FromHex("#44B5BA");
            var alert = Color.FromHex("#DF6464");
            var alertTouch = Color.FromHex("#A04848");
            var border = Color.FromHex("#CCCCCC");
            var overlay = Color.FromHex("#BB000000");

            Title = "Home";

            var rootLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Map
            var mapHost = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["SecondaryLighter"],
                Padding = new Thickness(0)
            };
            Grid.SetRow(mapHost, 0);
            Grid.SetRowSpan(mapHost, 3);
            customMap = new CustomMap
            {
                MapType = MapType.Street,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mapHost.Children.Add(customMap);
            mainGrid.Children.Add(mapHost);

            // Locate me
            var locateGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(10)
            };
            Grid.SetRow(locateGrid, 1);
            locateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            locateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            locateGrid.GestureRecognizers.Add(CreateTap("LocateMe"));
            var locateLabel = new Label
            {
                Text = "My Location",
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = AndroidFont(BoldFont)
            };
            Grid.SetColumn(locateLabel, 0);
            locateGrid.Children.Add(locateLabel);
            var locateImage = new CachedImage
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Source = "CurrentlocationMain_80x80.png"
            };
            Grid.SetColumn(locateImage, 1);
            locateGrid.Children.Add(locateImage);
            mainGrid.Children.Add(locateGrid);

            // Logged in panel
            var loggedInGrid = new Grid();
            Grid.SetRow(loggedInGrid, 2);
            loggedInGrid.SetBinding(IsVisibleProperty, "IsLogin");
            loggedInGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            loggedInGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            loggedInGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

            var loggedInFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                OutlineColor = Color.LightGray,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                Margin = new Thickness(10)
            };
            Grid.SetRow(loggedInFrame, 1);
            Grid.SetRowSpan(loggedInFrame, 1);

            var loggedInContent = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };

            pnlActionInfo = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 2
            };

            var infoStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };

            var greetingGrid = new Grid { HorizontalOptions = LayoutOptions.Center };
            greetingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            greetingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var greetingLabel = new Label
            {
                Text = "Hi! ",
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = darkText,
                Font = ParseFont("Regular, 14"),
                FontFamily = AndroidFont(LightFont)
            };
            Grid.SetColumn(greetingLabel, 0);
            greetingGrid.Children.Add(greetingLabel);
            var accountNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = darkText,
                Font = ParseFont("Bold, 16"),
                FontFamily = AndroidFont(BoldFont)
            };
            accountNameLabel.SetBinding(Label.TextProperty, "AccountName");
            Grid.SetColumn(accountNameLabel, 1);
            greetingGrid.Children.Add(accountNameLabel);
            infoStack.Children.Add(greetingGrid);

            var purchaseFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                OutlineColor = alert,
                BackgroundColor = alert,
                Padding = new Thickness(10),
                Margin = new Thickness(5)
            };
            purchaseFrame.SetBinding(IsVisibleProperty, "HasNotActivePackage");
            var purchaseStack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(3)
            };
            SetTouch(purchaseStack, "PurchasePackage", alertTouch);
            purchaseStack.Children.Add(new Label
            {
                Text = "PURCHASE PACKAGE",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = AndroidFont(BoldFont)
            });
            purchaseFrame.Content = purchaseStack;
            infoStack.Children.Add(purchaseFrame);

            var packageGrid = new Grid { HorizontalOptions = LayoutOptions.Center };
            packageGrid.SetBinding(IsVisibleProperty, "HasActivePackage");
            packageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            packageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            var packageCaption = new Label
            {
                Text = "Active Package: ",
                TextColor = darkText,
                Font = ParseFont("Regular, 14"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontFamily = AndroidFont(LightFont)
            };
            Grid.SetColumn(packageCaption, 0);
            packageGrid.Children.Add(packageCaption);
            var packageDuration = new Label
            {
                TextColor = accent,
                FontAttributes = FontAttributes.Bold,
                Font = ParseFont("Bold, 16"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = AndroidFont(BoldFont)
            };
            packageDuration.SetBinding(Label.TextProperty, "ActivePackageDuration");
            Grid.SetColumn(packageDuration, 1);
            packageGrid.Children.Add(packageDuration);
            infoStack.Children.Add(packageGrid);

            var rideGrid = new Grid { HorizontalOptions = LayoutOptions.Center };
            rideGrid.SetBinding(IsVisibleProperty, "HasActiveRide");
            rideGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            rideGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });

            var bikeNoGrid = new Grid { HorizontalOptions = LayoutOptions.Center };
            Grid.SetColumn(bikeNoGrid, 0);
            bikeNoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            bikeNoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var bikeNoCaption = new Label
            {
                Text = "Bike No:",
                TextColor = darkText,
                Font = ParseFont("Regular, 14")
            };
            Grid.SetColumn(bikeNoCaption, 0);
            bikeNoGrid.Children.Add(bikeNoCaption);
            var bikeNoLabel = new Label
            {
                TextColor = accent,
                FontAttributes = FontAttributes.Bold,
                Font = ParseFont("Bold, 14"),
                FontFamily = AndroidFont(BoldFont)
            };
            bikeNoLabel.SetBinding(Label.TextProperty, "CurrentBikeNo");
            Grid.SetColumn(bikeNoLabel, 1);
            bikeNoGrid.Children.Add(bikeNoLabel);
            rideGrid.Children.Add(bikeNoGrid);

            var durationGrid = new Grid { HorizontalOptions = LayoutOptions.Center };
            Grid.SetColumn(durationGrid, 1);
            durationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            durationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var durationCaption = new Label
            {
                Text = "Duration:",
                TextColor = darkText,
                Font = ParseFont("Regular, 14")
            };
            Grid.SetColumn(durationCaption, 0);
            durationGrid.Children.Add(durationCaption);
            var durationLabel = new Label
            {
                TextColor = darkText,
                FontAttributes = FontAttributes.Bold,
                Font = ParseFont("Bold, 14")
            };
            durationLabel.SetBinding(Label.TextProperty, "CurrentBikeDuration");
            Grid.SetColumn(durationLabel, 1);
            durationGrid.Children.Add(durationLabel);
            rideGrid.Children.Add(durationGrid);
            infoStack.Children.Add(rideGrid);

            var dockingFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                OutlineColor = alert,
                BackgroundColor = alert,
                Padding = new Thickness(5),
                Margin = new Thickness(5)
            };
            dockingFrame.SetBinding(IsVisibleProperty, "HasActiveRide");
            var dockingStack = new StackLayout { Spacing = 0 };
            dockingStack.Children.Add(new Label
            {
                Text = "Please Check Bike Docking Properly Before Leaving",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Font = ParseFont("Bold, 14"),
                FontFamily = AndroidFont(BoldFont)
            });
            dockingFrame.Content = dockingStack;
            infoStack.Children.Add(dockingFrame);
            pnlActionInfo.Children.Add(infoStack);

            var scanGrid = new Grid { ColumnSpacing = 0 };
            scanGrid.SetBinding(IsVisibleProperty, "ShowScan");
            scanGrid.SetBinding(IsEnabledProperty, "EnableScan");
            scanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            scanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            scanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
            scanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            scanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            var scanStack = new StackLayout
            {
                Spacing = 2,
                IsVisible = true
            };
            Grid.SetColumn(scanStack, 2);
            var scanButton = new BorderView
            {
                BorderColor = border,
                BorderWidth = 2,
                CornerRadius = 10,
                Content = new CachedImage
                {
                    DownsampleToViewSize = true,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Aspect = Aspect.AspectFit,
                    Source = "icon_scan.png"
                }
            };
            SetTouch(scanButton, "Scan", border);
            scanStack.Children.Add(scanButton);
            var scanImage = new CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFit,
                Source = "icon_scan.png"
            };
            scanImage.GestureRecognizers.Add(CreateTap("Scan"));
            scanStack.Children.Add(new Frame
            {
                CornerRadius = 10,
                IsVisible = false,
                OutlineColor = border,
                BackgroundColor = Color.FromHex("#F0F0F0"),
                Padding = new Thickness(5),
                Margin = new Thickness(5),
                Content = scanImage
            });
            scanGrid.Children.Add(scanStack);
            pnlActionInfo.Children.Add(scanGrid);
            loggedInContent.Children.Add(pnlActionInfo);

            var busyOverlay = new StackLayout
            {
                BackgroundColor = Color.White,
                Opacity = 0.7,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = Device.RuntimePlatform == Device.iOS ? StackOrientation.Horizontal : StackOrientation.Vertical
            };
            busyOverlay.SetBinding(IsVisibleProperty, "IsBusy");
            AbsoluteLayout.SetLayoutFlags(busyOverlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(busyOverlay, new Rectangle(0, 0, 1, 1));
            var busyGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            busyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            busyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            busyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var busyTop = new StackLayout();
            Grid.SetRow(busyTop, 0);
            busyGrid.Children.Add(busyTop);
            var busyMiddle = new StackLayout();
            Grid.SetRow(busyMiddle, 1);
            var busyIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Color = Device.RuntimePlatform == Device.Android ? Color.FromHex("#555555") : default(Color)
            };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyMiddle.Children.Add(busyIndicator);
            busyGrid.Children.Add(busyMiddle);
            var busyBottom = new StackLayout();
            Grid.SetRow(busyBottom, 2);
            busyGrid.Children.Add(busyBottom);
            busyOverlay.Children.Add(busyGrid);
            loggedInContent.Children.Add(busyOverlay);

            loggedInFrame.Content = loggedInContent;
            loggedInGrid.Children.Add(loggedInFrame);
            mainGrid.Children.Add(loggedInGrid);

            // Login panel
            var loginGrid = new Grid();
            Grid.SetRow(loginGrid, 2);
            loginGrid.SetBinding(IsVisibleProperty, "IsNotLogin");
            loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            loginGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            var loginOuterFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                OutlineColor = Color.LightGray,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                Margin = new Thickness(10)
            };
            Grid.SetRow(loginOuterFrame, 0);
            Grid.SetRowSpan(loginOuterFrame, 1);
            var loginFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                OutlineColor = alert,
                BackgroundColor = alert,
                Padding = new Thickness(10),
                Margin = new Thickness(5)
            };
            var loginStack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(3)
            };
            SetTouch(loginStack, "Login", alertTouch);
            loginStack.Children.Add(new Label
            {
                Text = "Login / Signup",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = AndroidFont(BoldFont)
            });
            loginFrame.Content = loginStack;
            loginOuterFrame.Content = loginFrame;
            loginGrid.Children.Add(loginOuterFrame);
            mainGrid.Children.Add(loginGrid);

            // Hidden locate me panel
            var locatePanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 40, 10, 0),
                HeightRequest = 80,
                WidthRequest = 220
            };
            Grid.SetColumn(locatePanel, 0);
            Grid.SetRow(locatePanel, 0);
            var locatePanelGrid = new Grid();
            locatePanelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            locatePanelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            locatePanelGrid.GestureRecognizers.Add(CreateTap("LocateMe"));
            var locatePanelLabel = new Label
            {
                Text = "My Location",
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = AndroidFont(BoldFont)
            };
            Grid.SetColumn(locatePanelLabel, 1);
            locatePanelGrid.Children.Add(locatePanelLabel);
            var locatePanelImage = new CachedImage
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Source = "CurrentlocationMain_80x80.png"
            };
            Grid.SetColumn(locatePanelImage, 0);
            locatePanelGrid.Children.Add(locatePanelImage);
            locatePanel.Children.Add(locatePanelGrid);
            mainGrid.Children.Add(locatePanel);

            // Map layer toggles
            pnlCheckbox = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 10, 10, 0),
                HeightRequest = 80,
                WidthRequest = 220
            };
            Grid.SetColumn(pnlCheckbox, 0);
            Grid.SetRow(pnlCheckbox, 0);

            var stationGrid = new Grid();
            stationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            stationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var stationLabel = new Label
            {
                Text = "ElneTor Station",
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = AndroidFont(BoldFont)
            };
            Grid.SetColumn(stationLabel, 0);
            stationGrid.Children.Add(stationLabel);
            var stationLegend = new StackLayout
            {
                HeightRequest = 40,
                WidthRequest = 40
            };
            Grid.SetColumn(stationLegend, 1);
            SetTouch(stationLegend, "StationList", Color.White);
            stationLegend.Children.Add(new CachedImage
            {
                Source = "Station_legend_40x40.png",
                HeightRequest = 40,
                WidthRequest = 40,
                DownsampleToViewSize = true
            });
            stationGrid.Children.Add(stationLegend);
            var stationMarker = new StackLayout
            {
                HeightRequest = 20,
                WidthRequest = 20,
                BackgroundColor = Color.FromHex("#06A59D"),
                IsVisible = false
            };
            Grid.SetColumn(stationMarker, 1);
            stationGrid.Children.Add(stationMarker);
            var stationCheck = new CachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30,
                DownsampleToViewSize = true
            };
            Grid.SetColumn(stationCheck, 2);
            stationCheck.SetBinding(CachedImage.SourceProperty, "StationCheckedIcon");
            stationCheck.GestureRecognizers.Add(CreateTap("StationCheckTouched"));
            stationGrid.Children.Add(stationCheck);
            chkStation = new CheckBox
            {
                IsChecked = true,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            Grid.SetColumn(chkStation, 2);
            stationGrid.Children.Add(chkStation);
            pnlCheckbox.Children.Add(stationGrid);

            var privilegeGrid = new Grid { IsVisible = true };
            privilegeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            privilegeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            privilegeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var privilegeLabel = new Label
            {
                Text = "Link Privilege",
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = AndroidFont(BoldFont)
            };
            Grid.SetColumn(privilegeLabel, 0);
            privilegeGrid.Children.Add(privilegeLabel);
            var privilegeLegend = new StackLayout
            {
                HeightRequest = 40,
                WidthRequest = 40
            };
            Grid.SetColumn(privilegeLegend, 1);
            SetTouch(privilegeLegend, "LPList", Color.White);
            var privilegeLegendImage = new CachedImage
            {
                Source = "LinkPrivilege_legend_40x40.png",
                HeightRequest = 40,
                WidthRequest = 40,
                DownsampleToViewSize = true
            };
            Grid.SetColumn(privilegeLegendImage, 1);
            privilegeLegend.Children.Add(privilegeLegendImage);
            privilegeGrid.Children.Add(privilegeLegend);
            var privilegeCheck = new CachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30,
                DownsampleToViewSize = true
            };
            Grid.SetColumn(privilegeCheck, 2);
            privilegeCheck.SetBinding(CachedImage.SourceProperty, "LPCheckedIcon");
            privilegeCheck.GestureRecognizers.Add(CreateTap("LPCheckTouched"));
            privilegeGrid.Children.Add(privilegeCheck);
            chkLP = new CheckBox
            {
                IsChecked = true,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            Grid.SetColumn(chkLP, 2);
            privilegeGrid.Children.Add(chkLP);
            pnlCheckbox.Children.Add(privilegeGrid);
            mainGrid.Children.Add(pnlCheckbox);

            // Overlays
            var tutorialOverlay = new StackLayout { BackgroundColor = overlay };
            tutorialOverlay.SetBinding(IsVisibleProperty, "TutorialVisible");
            Grid.SetColumn(tutorialOverlay, 0);
            Grid.SetRow(tutorialOverlay, 0);
            Grid.SetRowSpan(tutorialOverlay, 3);
            mainGrid.Children.Add(tutorialOverlay);

            var adOverlay = new StackLayout { BackgroundColor = overlay };
            adOverlay.SetBinding(IsVisibleProperty, "AdVisible");
            Grid.SetColumn(adOverlay, 0);
            Grid.SetRow(adOverlay, 0);
            Grid.SetRowSpan(adOverlay, 3);
            mainGrid.Children.Add(adOverlay);

            // Advertisement
            var adFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = true,
                OutlineColor = Color.LightGray,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                Margin = new Thickness(20, 20, 20, 220)
            };
            adFrame.SetBinding(IsVisibleProperty, "AdVisible");
            Grid.SetRow(adFrame, 0);
            Grid.SetColumn(adFrame, 0);
            Grid.SetRowSpan(adFrame, 3);
            var adGrid = new Grid { HorizontalOptions = LayoutOptions.Fill };
            adGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            var adImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };
            Grid.SetRow(adImage, 0);
            adImage.SetBinding(Image.SourceProperty, "AdImageURL");
            adGrid.Children.Add(adImage);
            var adTitle = new Label
            {
                Font = ParseFont("Bold, 18"),
                TextColor = darkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = AndroidFont(BoldFont)
            };
            Grid.SetRow(adTitle, 1);
            adTitle.SetBinding(Label.TextProperty, "AdTitle");
            adGrid.Children.Add(adTitle);
            var adDescription = new Label
            {
                Font = ParseFont("Regular, 16"),
                TextColor = accent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = AndroidFont(BookFont)
            };
            Grid.SetRow(adDescription, 2);
            adDescription.SetBinding(Label.TextProperty, "AdDescription");
            adGrid.Children.Add(adDescription);
            var adButtons = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(adButtons, 3);
            adButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            adButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            var adActionLabel = new Label
            {
                Font = ParseFont("Bold,18"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10),
                FontFamily = AndroidFont(BookFont)
            };
            adActionLabel.SetBinding(Label.TextProperty, "AdAction");
            var adMoreButton = new BorderView
            {
                CornerRadius = 25,
                BorderColor = Color.White,
                BorderWidth = 1,
                BackgroundColor = accent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5),
                Content = adActionLabel
            };
            Grid.SetColumn(adMoreButton, 0);
            SetTouch(adMoreButton, "AdMore", accent);
            adButtons.Children.Add(adMoreButton);
            var adCloseButton = new BorderView
            {
                CornerRadius = 25,
                BorderColor = Color.White,
                BorderWidth = 1,
                BackgroundColor = accent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5),
                Content = new Label
                {
                    Text = "Close",
                    Font = ParseFont("Bold,18"),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10),
                    FontFamily = AndroidFont(BookFont)
                }
            };
            Grid.SetColumn(adCloseButton, 1);
            SetTouch(adCloseButton, "AdClose", accent);
            adButtons.Children.Add(adCloseButton);
            adGrid.Children.Add(adButtons);
            adFrame.Content = adGrid;
            mainGrid.Children.Add(adFrame);

            // Tutorial
            var tutorialFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = true,
                OutlineColor = Color.LightGray,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                Margin = new Thickness(20, 20, 20, 80)
            };
            tutorialFrame.SetBinding(IsVisibleProperty, "TutorialVisible");
            Grid.SetRow(tutorialFrame, 0);
            Grid.SetColumn(tutorialFrame, 0);
            Grid.SetRowSpan(tutorialFrame, 3);
            AllResults = new CarouselViewControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ShowIndicators = true,
                ItemTemplate = CreateInstructionTemplate()
            };
            tutorialFrame.Content = AllResults;
            mainGrid.Children.Add(tutorialFrame);

            var dismissFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = true,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                OutlineColor = Color.White,
                BackgroundColor = Color.FromHex("#E66668"),
                Padding = new Thickness(10),
                Margin = new Thickness(10)
            };
            dismissFrame.SetBinding(IsVisibleProperty, "TutorialVisible");
            Grid.SetRow(dismissFrame, 2);
            Grid.SetColumn(dismissFrame, 0);
            var dismissStack = new StackLayout { Padding = new Thickness(10) };
            SetTouch(dismissStack, "Dismiss", alertTouch);
            dismissStack.Children.Add(new Label
            {
                Text = "Dismiss",
                Font = ParseFont("Bold,16"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = AndroidFont(BoldFont)
            });
            dismissFrame.Content = dismissStack;
            mainGrid.Children.Add(dismissFrame);

            // Menu
            btnMenu = new BorderView
            {
                CornerRadius = 25,
                WidthRequest = 50,
                HeightRequest = 50,
                BorderColor = Color.White,
                BorderWidth = 1,
                BackgroundColor = accent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10),
                Padding = new Thickness(0),
                Content = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(15),
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 20,
                    WidthRequest = 20,
                    Source = "icon_menu.png"
                }
            };
            SetTouch(btnMenu, "Menu", accent);
            mainGrid.Children.Add(btnMenu);

            rootLayout.Children.Add(mainGrid);
            Content = rootLayout;
        }
    }
}
