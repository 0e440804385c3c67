/*
 * Previews a texture: it loads the pixels from a resource ID, a bitmap file or a texture file,
 * then converts them on a worker thread into a 24-bit color bitmap and an 8-bit alpha bitmap. The
 * color image is shown through a shader effect that takes the alpha bitmap as a second input. The
 * channel toggles set the effect's parameters and queue a delayed histogram redraw, which renders
 * the image through the same effect in a gray-info mode. The mouse wheel zooms, middle-drag pans
 * and a double-click switches between fit and 1:1, all by changing transforms declared in XAML.
 * Each new load or Clear cancels the previous token source, so only the latest load publishes its
 * result.
 */
namespace RENNOTIX.ToolsBase.WpfControls
{
    using RENNOTIX.Tools.BitmapUtil;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Resource;
    using RENNOTIX.Tools.ResourceFiles;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using RENNOTIX.Tools.Trace;

    /// <summary>
    /// Interaction logic for TextureControl.xaml
    /// </summary>
    public partial class TextureControl : UserControl, IDisposable
    {
        /// <summary>
        /// Extensions are compared without a leading dot and ignoring case. Matching resources are
        /// decoded by WPF through SetBitmap; any other resource is read as a texture file.
        /// </summary>
        static readonly HashSet<string> SUPPORTED_BITMAP_EXTENSIONS = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
        {
            "png", "jpg", "jpeg", "bmp", "gif", "tif", "tiff", "ico",
            "jxr", "hdp", "wdp"
        };

        BitmapSource colorBitmapSource;
        BitmapSource alphaBitmapSource;
        /// <summary>
        /// Created in the constructor with a 300 ms delay. OnColorChannelToggled queues it and
        /// Clear stops it.
        /// </summary>
        DelayedUpdate histogramUpdate;
        bool hasAlpha;
        /// <summary>
        /// Viewport-space position of the previous middle-drag sample. It is set on middle-button
        /// down and moved forward on each drag move.
        /// </summary>
        Point lastMousePosition;
        /// <summary>
        /// Pixel size of the current texture, held as double so the aspect divisions are floating
        /// point. Both stay 0 until the first load completes.
        /// </summary>
        double imageWidth;
        double imageHeight;
        /// <summary>
        /// Belongs to the SetRawAsync call in flight, and is null once that call has finished or
        /// been cancelled.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;


        public TextureControl()
        {
            histogramUpdate = new DelayedUpdate(CalculateHistogram, TimeSpan.FromMilliseconds(300));

            InitializeComponent();

            // Clear needs both the named XAML elements from InitializeComponent and
            // histogramUpdate, so it runs last.
            Clear();
        }

        /// <summary>
        /// Will clear out and zero all state concerning the texture
        /// </summary>
        public void Clear()
        {
            HasValidFormat = false;
            // Cancelling makes a pending SetRawAsync drop its result at its post-await check, so
            // an image that was still loading does not appear after Clear.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource = null;
            }
            histogramUpdate.Stop();
            hasAlpha = false;
            colorBitmapSource = null;
            alphaBitmapSource = null;
            TextureControlEffect.AlphaInput = null;
            Image.Source = null;
            HistogramImage.Source = null;
            ImageSizeText.Text = "-";
            ImageFormatText.Text = "-";
            DisableButtons();
        }

        /// <summary>
        /// Denotes if the currently selected texture has a valid format that we can convert + split
        /// </summary>
        public bool HasValidFormat
        {
            get;
            private set;
        }

        public void SetResource(ResourceID resourceID)
        {
            var filePath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resourceID);
            var extension = resourceID.Extension;
            if (SUPPORTED_BITMAP_EXTENSIONS.Contains(extension))
            {
                SetBitmap(filePath);
                return;
            }

            // For texture files, the display name minus its last extension becomes the version
            // name passed to GetVersionData. For example, "a.b.c" gives "a.b", and a name with no
            // dot is used whole.
            var cleanDisplayName = resourceID.DisplayName;
            int extStart = cleanDisplayName.LastIndexOf('.');
            if (extStart != -1)
            {
                cleanDisplayName = cleanDisplayName.Substring(0, extStart);
            }
            SetFile(filePath, cleanDisplayName);
        }

        public void SetBitmap(string fileName)
        {
            try
            {
                // Converting to Bgra32 gives 4 bytes per pixel in B, G, R, A order, which matches
                // the "B8G8R8A8" format string passed on below.
                var bitmapImage = new FormatConvertedBitmap();
                bitmapImage.BeginInit();
                bitmapImage.Source = new BitmapImage(new Uri(fileName));
                bitmapImage.DestinationFormat = PixelFormats.Bgra32;
                bitmapImage.EndInit();

                // For example, a 256x128 image gives 131072 bytes with a stride of 1024.
                var pixels = new byte[bitmapImage.PixelWidth * bitmapImage.PixelHeight * 4];
                bitmapImage.CopyPixels(pixels, bitmapImage.PixelWidth * 4, 0);

                // SetRawAsync returns at its first await, so the conversion carries on after
                // SetBitmap has returned. The catch blocks cover only the decoding steps above.
                SetRawAsync(pixels, bitmapImage.PixelWidth, bitmapImage.PixelHeight, "B8G8R8A8");
            }
            catch (NotSupportedException)
            {
                // Clearing on failure keeps the previous texture from staying on screen beside the
                // warning.
                Clear();
                TraceSink.PostWarning("AssetBrowser", "{0} is not a supported bitmap format.", fileName);
            }
            catch (System.IO.FileNotFoundException)
            {
                Clear();
                TraceSink.PostWarning("AssetBrowser", "Cannot open {0} for display.", fileName);
            }
        }

        public void SetFile(string fileName, string versionName)
        {
            using (TextureFileReader reader = new TextureFileReader(fileName))
            {
                var data = reader.GetVersionData(versionName);

                SetRawAsync(data, reader.Width, reader.Height, reader.ExportType);
            }
        }

        /// <summary>
        /// The continuation after the await runs on the captured UI context, so all control updates
        /// below happen on the UI thread. Null data or a format that BitmapUtil cannot convert and
        /// split just clears the control.
        /// </summary>
        public async void SetRawAsync(byte[] data, int width, int height, string format)
        {
            if (data == null || !BitmapUtil.CanConvertAndSplitType(format))
            {
                Clear();
                return;
            }
            // This is set before the conversion finishes, so it already reads true while a load is
            // still running.
            HasValidFormat = true;

            // Bgr24 needs 3 bytes per pixel and Gray8 needs 1, so a 4x2 texture gets 24 and 8
            // bytes. Fresh buffers are allocated per call, so a superseded worker never writes
            // into the current load's arrays.
            byte[] color = new byte[width * height * 3];
            byte[] alpha = new byte[width * height];

            // A newer call supersedes any earlier load, so the earlier load is cancelled before
            // this one takes the field.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource = null;
            }
            var tokenSource = new CancellationTokenSource();
            cancellationTokenSource = tokenSource;
            CancellationToken cancelToken = tokenSource.Token;

            Tuple<BitmapSource, BitmapSource> result;
            // Starts from the current hasAlpha; the conversion may overwrite it through the ref
            // parameter.
            bool newHasAlpha = hasAlpha;
            try
            {
                result = await Task.Run(() =>
                {
                    // Checks between the steps let a superseded load stop early. The token is also
                    // passed to Task.Run, so a load cancelled before it starts never runs.
                    cancelToken.ThrowIfCancellationRequested();

                    // newHasAlpha is written by reference on the worker thread. It is copied into
                    // hasAlpha on the UI thread only after the await.
                    BitmapUtil.ConvertAndSplitRawToBGR_A(data, color, alpha, format, width, height, ref newHasAlpha);

                    cancelToken.ThrowIfCancellationRequested();

                    var cbs = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null, color, width * 3);
                    // Freezing lets these bitmaps, created on the worker thread, be used by the UI
                    // thread.
                    cbs.Freeze();

                    cancelToken.ThrowIfCancellationRequested();

                    var abs = BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, alpha, width);
                    abs.Freeze();

                    cancelToken.ThrowIfCancellationRequested();

                    return new Tuple<BitmapSource, BitmapSource>(cbs, abs);
                }, cancelToken);
            }
            catch (OperationCanceledException)
            {
                // Ignore errors caused by cancellation
                return;
            }
            finally
            {
                // The field is reset only if it still holds this call's source, because a newer
                // call may already have replaced it.
                if (cancellationTokenSource == tokenSource)
                {
                    cancellationTokenSource = null;
                }
            }

            // A load whose work finished but which was cancelled in the meantime, by Clear or a
            // newer call, drops its result here.
            if (cancelToken.IsCancellationRequested)
            {
                return;
            }
            hasAlpha = newHasAlpha;

            colorBitmapSource = result.Item1;
            alphaBitmapSource = result.Item2;

            Image.Source = colorBitmapSource;
            TextureControlEffect.AlphaInput = new ImageBrush(alphaBitmapSource);

            ImageSizeText.Text = $"{width} x {height}";
            ImageFormatText.Text = format;

            imageWidth = width;
            imageHeight = height;

            // The shorter side is scaled down. A 512x256 texture gives aspect 2, so ScaleX is 1
            // and ScaleY is 0.5; a 256x512 texture gives ScaleX 0.5 and ScaleY 1.
            var aspect = imageWidth/imageHeight;

            if (aspect > 1.0)
            {
                TextureAspect.ScaleX = 1.0;
                TextureAspect.ScaleY = 1.0/aspect;
            }
            else
            {
                TextureAspect.ScaleX = aspect;
                TextureAspect.ScaleY = 1.0;
            }

            // The camera is sized from the new dimensions first, then the scale is set so the
            // whole image fits the viewport.
            ResetCamera();
            TextureScale.ScaleX = TextureScale.ScaleY = CalculateFullImageScale();

            TextureOffset.OffsetX = 0;
            TextureOffset.OffsetY = 0;

            // The alpha toggle has a third, null state that shows alpha only. Loading sets it to
            // true or false from hasAlpha.
            AlphaToggle.IsChecked = hasAlpha;

            // Called directly to push the effect parameters, update the buttons and queue a
            // histogram for the new image.
            OnColorChannelToggled();
        }

        public void Dispose()
        {
            DisposableUtil.DisposeAndNull(ref TextureControlEffect);
            DisposableUtil.DisposeAndNull(ref histogramUpdate);
        }

        /// <summary>
        /// Renders a histogram of the gray values of the current texture, capped so that dominant values do not flatten the rest.
        /// </summary>
        /// <remarks>Called by DelayedUpdate</remarks>
        void CalculateHistogram()
        {
            if (colorBitmapSource == null)
            {
                return;
            }

            try
            {
                // The width is capped at 512 and the height is scaled to match. A 2048x1024 source
                // gives 512x256, while a 300x200 source stays 300x200.
                var cutScalerSize = (int) Math.Min(512, Image.Source.Width);
                var cutScaler = cutScalerSize/Image.Source.Width;

                var cutScalerHeight = (int) (cutScaler*Image.Source.Height);

                var grayInfo = RenderGrayInfo((int) cutScalerSize, cutScalerHeight);

                long[] histogram;
                // With alpha, the helper that skips transparent pixels is used, so empty areas do
                // not swamp the counts.
                if (hasAlpha)
                {
                    histogram = Histogram.CalculateFromGrayInfoSkipTransparent(grayInfo, (int) cutScalerSize, cutScalerHeight);
                }
                else
                {
                    histogram = Histogram.CalculateFromGrayInfo(grayInfo, (int) cutScalerSize, cutScalerHeight);
                }

                // Following black magic calculates a numeric value for the usefulness of values.
                // Basically, we are extending the histogram when certain regions are basically noise instead of useful image information
                // It is completely from an outside finding using trial and error applied to many textures.

                int numPixels = (int)cutScalerSize * cutScalerHeight;

                // Mean bucket index weighted by count. The sum is a long, so dividing by numPixels
                // truncates it to a whole number.
                var histogramMean = histogram.Select((t, i) => i*t).Sum()/numPixels;
                var histogramStddev = histogram.Select((value, i) => Math.Pow(value - histogramMean, 2)*i).Sum()/numPixels;
                var histogramStdDev = Math.Sqrt(histogramStddev);

                // Sorted by descending share, so the walk below starts from the most common
                // bucket.
                var percents = histogram.Select(x => new {percent = x/(double) numPixels, value = x}).ToList();
                percents.Sort((a, b) => b.percent.CompareTo(a.percent));

                var gatheredSection = new List<List<long>> {new List<long> {percents.First().value}};

                // A count starts a new group when it falls more than two deviations below the
                // first, and largest, count of the current group; otherwise it joins that group.
                foreach (var percent in percents.Skip(1))
                {
                    var currentValue = gatheredSection.Last();
                    var last = currentValue.First();

                    if (percent.value < last - histogramStdDev*2)
                    {
                        gatheredSection.Add(new List<long> {percent.value});
                    }
                    else
                    {
                        currentValue.Add(percent.value);
                    }
                }

                // Picks the first group with at least two counts, which skips a lone dominant
                // spike. If no group qualifies, First throws and the catch below handles it.
                var usefulSection = gatheredSection.First(x => x.Count >= 2);

                var max = histogram.Max();

                // The cap is the first count of that group plus two deviations, but never above
                // the real maximum. For example, sorted counts 9000, 400, 380, 50 with a deviation
                // of 100 form the groups [9000], [400, 380] and [50], giving a cap of 600.
                var capValue = usefulSection.First() + histogramStdDev*2;
                histogram = histogram.Select(value => (long) G2Math.Clamp(value, 0, Math.Min(capValue, max))).ToArray();

                // Scaled to 32 rows to match the 256x32 render.
                var scaledHistogram = Histogram.Scale(histogram, 32);

                var histogramImage = Histogram.Render(scaledHistogram, 256, 32);

                HistogramImage.Source = histogramImage;
            }
            catch (Exception e)
            {
                // On any failure the previous histogram image stays as it was and the error is
                // only traced.
                TraceSink.TraceError("TextureControl", "Error while creating histogram:\n{0}", e);
            }
        }

        /// <summary>
        /// Renders the color bitmap offscreen through the shared effect with RenderGrayInfo
        /// switched on, and returns the result as Pbgra32 bytes, 4 per pixel.
        /// </summary>
        byte[] RenderGrayInfo(int width, int height)
        {
            var fullGrid = new Grid();
            // Elements outside the visual tree must be measured and arranged by hand, or they have
            // no size and render nothing.
            Arrange(fullGrid, width, height);

            var histogramGrid = new Grid();
            Arrange(histogramGrid, width, height);
            // The on-screen effect instance is reused, so the current channel and alpha settings
            // shape the gray values. The flag is switched back off after rendering so the
            // displayed image returns to normal.
            histogramGrid.Effect = TextureControlEffect;

            TextureControlEffect.RenderGrayInfo = 1.0;

            fullGrid.Children.Add(histogramGrid);

            var bitmapSource = new Image
            {
                Source = colorBitmapSource,
            };
            Arrange(bitmapSource, width, height);
            histogramGrid.Children.Add(bitmapSource);

            var fullBounds = VisualTreeHelper.GetDescendantBounds(fullGrid);

            var renderTarget = new RenderTargetBitmap(width,
                height, 96, 96, PixelFormats.Pbgra32);

            var drawVisual = new DrawingVisual();
            using (DrawingContext ctx = drawVisual.RenderOpen())
            {
                var vb = new VisualBrush(fullGrid);
                ctx.DrawRectangle(vb, null,
                    new Rect(new Point(), fullBounds.Size));
            }

            renderTarget.Render(drawVisual);

            TextureControlEffect.RenderGrayInfo = 0.0;

            // The stride is 4 bytes times the width, matching Pbgra32.
            var pixels = new byte[(int) renderTarget.Width*(int) renderTarget.Height*4];
            renderTarget.CopyPixels(pixels, 4*(int) renderTarget.Width, 0);

            return pixels;
        }

        static void Arrange(UIElement uiElement, int width, int height)
        {
            uiElement.Measure(new Size(width, height));
            uiElement.Arrange(new Rect(0, 0, width, height));
            uiElement.UpdateLayout();
        }

        void SetupButtons()
        {
            AlphaToggle.IsEnabled = hasAlpha;
            // When alpha is present and the toggle is null, the effect shows alpha only, so the
            // color toggles are disabled.
            bool isRGB = !hasAlpha || AlphaToggle.IsChecked != null;
            RedToggle.IsEnabled = isRGB;
            GreenToggle.IsEnabled = isRGB;
            BlueToggle.IsEnabled = isRGB;
        }

        void DisableButtons()
        {
            AlphaToggle.IsEnabled = false;
            RedToggle.IsEnabled = false;
            GreenToggle.IsEnabled = false;
            BlueToggle.IsEnabled = false;
        }

        void OnColorChannelToggled(object sender = null, RoutedEventArgs e = null)
        {
            if (hasAlpha)
            {
                // A null alpha toggle means alpha only; true or false sets whether alpha is
                // applied.
                bool isRGB = AlphaToggle.IsChecked == null;
                TextureControlEffect.ShowOnlyAlpha = isRGB ? 1.0 : 0.0;
                if (!isRGB)
                {
                    TextureControlEffect.Alpha = AlphaToggle.IsChecked.Value ? 1.0 : 0.0;
                }
            }
            else
            {
                TextureControlEffect.Alpha = 1.0;
                TextureControlEffect.ShowOnlyAlpha = 0.0;
            }
            TextureControlEffect.Red = RedToggle.IsChecked.Value ? 1.0 : 0.0;
            TextureControlEffect.Green = GreenToggle.IsChecked.Value ? 1.0 : 0.0;
            TextureControlEffect.Blue = BlueToggle.IsChecked.Value ? 1.0 : 0.0;

            SetupButtons();

            // Every change to a channel alters the gray values, so the histogram is requeued.
            histogramUpdate.QueueUpdate();
        }

        void Viewport_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The cursor position over Image is read before and after the scale change. The
            // difference is fed to TranslateImage so the point under the cursor stays in place.
            var oldPos = e.GetPosition(Image);

            if (e.Delta > 0)
            {
                TextureScale.ScaleX *= 2;
            }
            else
            {
                TextureScale.ScaleX *= 0.5;
            }

            // Each wheel step doubles or halves the scale, clamped to [0.1, 10]; for example, 8
            // becomes 16 and is clamped to 10.
            TextureScale.ScaleX = G2Math.Clamp(TextureScale.ScaleX, 0.1f, 10);
            TextureScale.ScaleY = TextureScale.ScaleX;

            var newPos = e.GetPosition(Image);

            var translation = newPos - oldPos;

            TranslateImage(translation);
        }


        void Viewport_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.MiddleButton != MouseButtonState.Pressed)
            {
                return;
            }

            var currentPos = e.GetPosition(Viewport);

            // Both points are converted into Image coordinates so the pan follows the cursor at
            // any zoom level.
            var currentPosOnImage = Viewport.TranslatePoint(currentPos, Image);
            var lastPosOnImage = Viewport.TranslatePoint(lastMousePosition, Image);

            var difference = currentPosOnImage - lastPosOnImage;

            TranslateImage(difference);

            lastMousePosition = currentPos;

            e.Handled = true;
        }

        void Viewport_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                TextureOffset.OffsetX = 0;
                TextureOffset.OffsetY = 0;

                var fullScale = CalculateFullImageScale();

                // A double-click resets the pan and goes to fit scale, or to 1.0 when the scale
                // already equals the fit scale.
                TextureScale.ScaleX = TextureScale.ScaleY = Math.Abs(TextureScale.ScaleX - fullScale) > double.Epsilon ? fullScale : 1.0;
            }
            e.Handled = true;
        }

        void Viewport_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                lastMousePosition = e.GetPosition(Viewport);
                e.Handled = true;
            }
        }

        void Viewport_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResetCamera();

            // The scale is recomputed only when it is zero; otherwise the user's zoom is kept
            // across resizes.
            if (Math.Abs(TextureScale.ScaleX) < double.Epsilon)
            {
                TextureScale.ScaleX = TextureScale.ScaleY = CalculateFullImageScale();
            }
        }

        void ResetCamera()
        {
            // Both branches come to the viewport width divided by one image side, since
            // viewportAspect times ActualHeight equals ActualWidth. In an 800x600 viewport, a
            // 400x200 image gives 2 and a 200x400 image gives 800/400 = 2.
            var imageAspect = imageWidth/imageHeight;
            var viewportAspect = Viewport.ActualWidth/Viewport.ActualHeight;

            if (imageAspect >= 1.0)
            {
                ViewportCamera.Width = (Viewport.ActualWidth)/imageWidth;
            }
            else
            {
                ViewportCamera.Width = (viewportAspect*Viewport.ActualHeight)/imageHeight;
            }
        }

        double CalculateFullImageScale()
        {
            var viewportAspect = Viewport.ActualWidth/Viewport.ActualHeight;
            var imageAspect = imageWidth/imageHeight;

            // The side that limits the fit decides the scale. In an 800x600 viewport, a 400x200
            // image is width-limited at 2, while a 200x400 image is height-limited at 1.5.
            if (viewportAspect > imageAspect)
            {
                return (Viewport.ActualHeight)/imageHeight;
            }

            return Viewport.ActualWidth/imageWidth;
        }

        void TranslateImage(Vector difference)
        {
            // Offsets are fractions of Image's size, and the Y sign is flipped relative to screen
            // coordinates.
            TextureOffset.OffsetX += difference.X/Image.ActualWidth;
            TextureOffset.OffsetY -= difference.Y/Image.ActualHeight;
        }
    }
}
