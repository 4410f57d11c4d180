/*
 * Supplies the item template for the tutorial carousel. Each item's image, title and instruction
 * bind to its ImageURL, InstructionTitle and Instruction properties, with fonts chosen through
 * AndroidFont.
 */
using System;
using FormsToolkit;
using DravoDor.Controls;
using DravoDor.Helper;
using DravoDor.Models;
using DravoDor.UI.Views.LinkPrivileges;
using DravoDor.UI.Views.Stations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;


namespace DravoDor.Views.Main
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Each carousel item is a four-row grid: the image takes the star row, the title sits in a
        /// 30-unit row, the instruction sizes to its text, and the last 30-unit row stays empty as
        /// a bottom gap.
        /// </summary>
        private static DataTemplate CreateInstructionTemplate()
        {
            // The factory runs once per carousel item, so each item gets its own grid and labels,
            // whose bindings resolve against that item.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The star row gets whatever height the fixed and auto rows leave; e.g. in a
                // 500-unit item with a 40-unit instruction, the image gets 500 - 30 - 40 - 30 =
                // 400.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(image, 0);
                // If an item has no ImageURL, the image stays empty, but its row still takes the
                // remaining height.
                image.SetBinding(Image.SourceProperty, "ImageURL");
                grid.Children.Add(image);

                var lblTitle = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                    TextColor = Color.FromHex("#222222"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = AndroidFont(BoldFont)
                };
                Grid.SetRow(lblTitle, 1);
                lblTitle.SetBinding(Label.TextProperty, "InstructionTitle");
                grid.Children.Add(lblTitle);

                var lblInstruction = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16,
                    TextColor = Color.FromHex("#44B5BA"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = AndroidFont(BookFont)
                };
                Grid.SetRow(lblInstruction, 2);
                // A longer instruction grows this auto row and takes that height from the image
                // above it.
                lblInstruction.SetBinding(Label.TextProperty, "Instruction");
                grid.Children.Add(lblInstruction);

                return grid;
            });
        }
    }
}
