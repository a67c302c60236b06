// Stand-in for SignaturePad.Forms' SignaturePadView: holds the strokes drawn on it and draws them to an image.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    /// <summary>
    /// The pad: Strokes are lists of points in view units; Points is all of them in one list with
    /// Point.Zero between strokes (as the package gives them). It shows as a label that counts the
    /// strokes, the way the console screen can show it.
    /// </summary>
    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), string.Empty);
        public static readonly BindableProperty PromptTextProperty = BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView), string.Empty);

        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public string PromptText { get => (string)GetValue(PromptTextProperty); set => SetValue(PromptTextProperty, value); }

        List<List<Point>> strokes = new List<List<Point>>();
        readonly Label label = new Label();

        public SignaturePadView()
        {
            // The view's content is only a label showing the stroke count, so CaptionText and
            // PromptText are stored but never displayed and there is nothing to draw on, unlike
            // SignaturePad.Forms, whose pad shows its caption and prompt over an area the user
            // signs in.
            Content = label;
            Show();
        }

        public bool IsBlank => strokes.Count == 0;

        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get => strokes.Select(s => s.ToList()).ToList();
            set
            {
                strokes = (value ?? Enumerable.Empty<IEnumerable<Point>>()).Select(s => s.ToList()).Where(s => s.Count > 0).ToList();
                Show();
            }
        }

        public IEnumerable<Point> Points
        {
            get => strokes.SelectMany((s, i) => i == 0 ? s : s.Prepend(Point.Zero)).ToList();
            set
            {
                var result = new List<List<Point>> { new List<Point>() };
                foreach (var p in value ?? Enumerable.Empty<Point>())
                {
                    if (p == Point.Zero) result.Add(new List<Point>());
                    else result[result.Count - 1].Add(p);
                }
                Strokes = result;
            }
        }

        public void Clear() => Strokes = null;

        void Show() => label.Text = $"✍ {strokes.Count} strokes";

        /// <summary>
        /// The strokes drawn in strokeColor on fillColor; cropped to the strokes (plus a margin)
        /// when shouldCrop, else the view's size.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            var all = strokes.SelectMany(s => s).ToList();
            const float margin = 5;
            float left = 0, top = 0;
            float width = (float)(WidthRequest > 0 ? WidthRequest : all.Max(p => p.X) + margin);
            float height = (float)(HeightRequest > 0 ? HeightRequest : all.Max(p => p.Y) + margin);
            if (shouldCrop)
            {
                left = (float)all.Min(p => p.X) - margin;
                top = (float)all.Min(p => p.Y) - margin;
                width = (float)all.Max(p => p.X) + margin - left;
                height = (float)all.Max(p => p.Y) + margin - top;
            }
            using var surface = SKSurface.Create(new SKImageInfo(System.Math.Max(1, (int)width), System.Math.Max(1, (int)height)));
            var canvas = surface.Canvas;
            canvas.Clear(ToSk(fillColor));
            using var paint = new SKPaint { Color = ToSk(strokeColor), StrokeWidth = 2, IsStroke = true, IsAntialias = true, StrokeCap = SKStrokeCap.Round };
            foreach (var stroke in strokes)
            {
                for (var i = 0; i < stroke.Count; i++)
                {
                    var from = stroke[System.Math.Max(0, i - 1)];
                    canvas.DrawLine((float)from.X - left, (float)from.Y - top, (float)stroke[i].X - left, (float)stroke[i].Y - top, paint);
                }
            }
            using var image = surface.Snapshot();
            var data = image.Encode(format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100);
            return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
        }

        static SKColor ToSk(Color c) => new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
    }
}
