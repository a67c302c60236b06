/*
 * Connects a hand-drawn note pad to its view model. When the page appears, it gives the view model
 * three callbacks: one reads the strokes, one writes them, and one renders the drawing as a PNG
 * stream. Stroke points are stored in the view model as a share of the note view's width and
 * height, multiplied by a base factor. They are converted back to view coordinates for display,
 * with an extra display-density step on iOS. Setup and teardown errors are swallowed.
 */
using System;
using System.Linq;
using ChatPointX.ViewModels;
using Prism.Navigation;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotePage : ContentPage, IDestructible
    {
        NotePageViewModel vm;

        /// <summary>
        /// Size-independent units per full note width or height.
        /// </summary>
        const int BASE_SCALE_FACTOR = 1000;

        public NotePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                vm = (NotePageViewModel)BindingContext;

                // The order is up, copy, down: the view model gets stored units, and the pad goes
                // back to drawing view coordinates.
                vm.GetSignaturePadViewStroke = () =>
                {
                    ScaleUpPoints();
                    vm.HandWritternNoteStrokes = signatureView.Strokes;
                    ScaleDownPoints();
                };

                vm.SetSignaturePadViewStroke = () =>
                {
                    signatureView.Strokes = vm.HandWritternNoteStrokes;
                    // Strokes from the view model arrive in stored units, so they must be scaled
                    // down before they display correctly.
                    ScaleDownPoints();
                };

                vm.GetSignaturePadViewImageStream = async () =>
                {
                    return await signatureView.GetImageStreamAsync(
                        SignatureImageFormat.Png,
                        Color.Black,
                        Color.White,
                        true,
                        true
                    );
                };

                //Assign the initial stroke of item

                signatureView.Strokes = vm.HandWritternNoteStrokes;
                // Assign the initial scale factor of the image on signature view
                ScaleDownPoints();
            }
            catch
            {
                // ignored 
            }
        }

        void ScaleUpPoints()
        {
            var points = signatureView.Points;
            var newPoints = new System.Collections.Generic.List<Point>();

            for (var i = 0; i < points.Count(); i++)
            {
                var p = points.ElementAt(i);

                // in Xamarin forms, the UI scaling of iOS and Android is different, should multiply density factor on iOS
                if (Device.RuntimePlatform == Device.iOS)
                {
                    p.X *= DeviceDisplay.MainDisplayInfo.Density;
                    p.Y *= DeviceDisplay.MainDisplayInfo.Density;
                }

                // On Android, with NoteViewWidth 300, X=150 becomes 150*1000/300 = 500. A zero
                // width or height would divide by zero here.
                p.X = p.X * BASE_SCALE_FACTOR / vm.NoteViewWidth;
                p.Y = p.Y * BASE_SCALE_FACTOR / vm.NoteViewHeight;
                newPoints.Add(p);
            }

            signatureView.Points = newPoints;
        }

        void ScaleDownPoints()
        {
            var points = signatureView.Points;
            var newPoints = new System.Collections.Generic.List<Point>();

            for (var i = 0; i < points.Count(); i++)
            {
                var p = points.ElementAt(i);

                //  in Xamarin forms, the UI scaling of iOS and Android is different, should divide density factor on iOS
                if (Device.RuntimePlatform == Device.iOS)
                {
                    p.X /= DeviceDisplay.MainDisplayInfo.Density;
                    p.Y /= DeviceDisplay.MainDisplayInfo.Density;
                }


                // This is the inverse of ScaleUpPoints: 500/1000*300 gives back 150.
                p.X = p.X / BASE_SCALE_FACTOR * vm.NoteViewWidth;
                p.Y = p.Y / BASE_SCALE_FACTOR * vm.NoteViewHeight;
                newPoints.Add(p);
            }

            signatureView.Points = newPoints;
        }

        void IDestructible.Destroy()
        {
            try
            {
                // Clears the custom navigation title view when the page is destroyed.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        ~NotePage()
        {
        }
    }
}
