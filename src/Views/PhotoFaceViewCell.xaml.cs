/*
 * Draws a radar chart of the bound photo face's age, beauty and charisma scores each time the cell
 * appears, coloring lines and text by the theme setting. The partial class relies on markup that
 * supplies InitializeComponent and peopleChartView.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using Microcharts;
using Xamarin.Essentials;
using Xamarin.Forms;
using ChatPointX.i18n;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoFaceViewCell
    {
        public PhotoFaceViewCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Any exception is swallowed and the chart is left unset, including a BindingContext
            // that is null or not a PhotoFace.
            try
            {
                var photoFace = (Models.PhotoFace)BindingContext;
                // Age level is multiplied by 20 before plotting on the 0–100 scale, so a level of
                // 3 plots at 60.
                var AgeLevelValue = 20 * photoFace.AgeLevelValue;
                // Theme value "2" gives white, and any other value gives black.
                var textColor = ChatPointX.Helpers.Settings.Theme == "2" ? SKColor.Parse("#FFFFFF") : SKColor.Parse("#000000");
                // The typeface is matched to the first character of the localized age label, so
                // that label's script can be drawn.
                var face = SkiaSharp.SKFontManager.Default.MatchCharacter("San Francisco", AppResources.Age[0]);
                var entries = new List<Microcharts.ChartEntry>
                {
                    new Microcharts.ChartEntry(AgeLevelValue) { Label = AppResources.Age, ValueLabel = photoFace.AgeLevel, Color = textColor , TextColor = textColor , ValueLabelColor = textColor },
                    new Microcharts.ChartEntry(photoFace.Beauty) { Label = AppResources.Beauty, ValueLabel = photoFace.BeautyLevel, Color = textColor , TextColor = textColor , ValueLabelColor = textColor },                    
                    new Microcharts.ChartEntry(photoFace.Charisma) { Label = AppResources.Charisma, ValueLabel = photoFace.CharismaLevel, Color = textColor, TextColor = textColor , ValueLabelColor = textColor },
                };

                // Min and max are fixed at 0 and 100, so all three axes share one scale.
                peopleChartView.Chart = new Microcharts.RadarChart()
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    BorderLineColor = textColor,
                    LabelTextSize = 25f,
                    MaxValue = 100f,
                    MinValue = 0f,
                    PointMode = PointMode.Circle,
                    Margin = 10,
                    Typeface = face
                }; ;
            }
            catch (Exception)
            {
                
            }           
        }      
    }
}
