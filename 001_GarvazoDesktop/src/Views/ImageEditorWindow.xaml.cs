/*
 * Lets the user place an image inside a square frame by panning and zooming, then bakes that
 * placement into a PNG. An image file is loaded into SourceImage. Mouse drag moves the shared
 * Translate transform, and the wheel or slider changes the shared Scale transform. After each
 * change, ClampPan keeps the offset within half the scaled image size. Save redraws the image at a
 * 300x300 size using those same transform values, publishes the result through ResultImage and
 * ResultBase64, and closes the window with DialogResult true.
 */
using Garvazo.Desktop.Models;
using Garvazo.Properties;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Garvazo.Desktop.Views
{
    public partial class ImageEditorWindow : Window
    {
        /// <summary>
        /// Used only for the first load; reloads and resets use _currentFilePath instead.
        /// </summary>
        private readonly string _sourcePath;
        /// <summary>
        /// Read only in the constructor, where it chooses the window title.
        /// </summary>
        private readonly ImageEditorMode _mode;
        /// <summary>
        /// Drag state set on mouse down, so each move computes the offset from the drag start
        /// instead of adding up small per-event steps.
        /// </summary>
        private bool _isDragging;
        private Point _dragStart;
        private double _startPanX;
        private double _startPanY;
        private string _currentFilePath;

        public BitmapSource ResultImage { get; private set; }
        /// <summary>
        /// Holds a full data URI (prefix plus base64 PNG), set only on a successful Save.
        /// </summary>
        public string ResultBase64 { get; private set; }

        public ImageEditorWindow(string imagePath, ImageEditorMode mode)
        {
            InitializeComponent();

            _sourcePath = imagePath;
            _mode = mode;
            _currentFilePath = imagePath;

            // Other modes keep the title the window already has.
            if (mode == ImageEditorMode.Background)
            {
                Title = "Настройка фона";
            }

            LoadImage(_sourcePath);
        }

        private void LoadImage(string path)
        {
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // The Uri constructor needs an absolute path; a relative one throws, and the catch
                // below reports it.
                bitmap.UriSource = new Uri(path);
                // OnLoad decodes the whole file inside EndInit, so read or format errors surface
                // within this try.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                SourceImage.Source = bitmap;
                // Updated only after a successful load, so a failed upload leaves Reset pointing
                // at the previous image.
                _currentFilePath = path;
                ResetPosition();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка загрузки: " + ex.Message);
            }
        }

        private void ResetPosition()
        {
            Scale.ScaleX = 1.0;
            Scale.ScaleY = 1.0;
            Translate.X = 0;
            Translate.Y = 0;
            ZoomSlider.Value = 1.0;
            if (ZoomValue != null)
                ZoomValue.Text = "100%";
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Image files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg" };
            if (dialog.ShowDialog() == true)
            {
                LoadImage(dialog.FileName);
            }
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;
            _dragStart = e.GetPosition((Border)sender);
            _startPanX = Translate.X;
            _startPanY = Translate.Y;
            ((Border)sender).CaptureMouse();
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging || SourceImage.Source == null) return;

            var pos = e.GetPosition((Border)sender);
            double deltaX = pos.X - _dragStart.X;
            double deltaY = pos.Y - _dragStart.Y;

            // Example: start pan 10 and pointer moved 25 gives X = 35, before clamping.
            Translate.X = _startPanX + deltaX;
            Translate.Y = _startPanY + deltaY;

            ClampPan();
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            ((Border)sender).ReleaseMouseCapture();
        }

        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event steps by a fixed 0.1, whatever the size of Delta; 2.95 + 0.1 = 3.05
            // is clamped to 3.0.
            double delta = e.Delta > 0 ? 0.1 : -0.1;
            double newScale = Scale.ScaleX + delta;
            newScale = Math.Max(0.5, Math.Min(3.0, newScale));
            Scale.ScaleX = newScale;
            Scale.ScaleY = newScale;
            // Moving the slider runs ZoomSlider_ValueChanged, which refreshes the percentage
            // label.
            ZoomSlider.Value = newScale;
            ClampPan();
        }

        private void ClampPan()
        {
            var bmp = SourceImage.Source as BitmapSource;
            if (bmp == null) return;

            // ScaleX alone is enough because every code path sets both axes to the same value.
            double scale = Scale.ScaleX;
            double imgWidth = bmp.PixelWidth * scale;
            double imgHeight = bmp.PixelHeight * scale;

            // Example: a 400-pixel-wide image at scale 1.5 is 600 wide, so X is clamped to ±300;
            // pixel size is used, not DPI-adjusted size.
            double maxX = imgWidth / 2;
            double maxY = imgHeight / 2;
            Translate.X = Math.Max(-maxX, Math.Min(maxX, Translate.X));
            Translate.Y = Math.Max(-maxY, Math.Min(maxY, Translate.Y));
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Guards against the event firing before the transform exists.
            if (Scale != null)
            {
                Scale.ScaleX = e.NewValue;
                Scale.ScaleY = e.NewValue;
                if (ZoomValue != null)
                    ZoomValue.Text = $"{(int)(e.NewValue * 100)}%";
                ClampPan();
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // LoadImage resets again after re-reading the file, so the view ends at scale 1 with
            // no offset.
            ResetPosition();
            if (_currentFilePath != null)
                LoadImage(_currentFilePath);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int canvasSize = 300; // размер области
                var rtb = new RenderTargetBitmap(canvasSize, canvasSize, 96, 96, PixelFormats.Pbgra32);
                var drawingVisual = new DrawingVisual();
                using (var dc = drawingVisual.RenderOpen())
                {
                    // Black fills any part of the square the image does not cover.
                    dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, canvasSize, canvasSize));
                    var bmp = SourceImage.Source as BitmapSource;
                    if (bmp != null)
                    {
                        double scale = Scale.ScaleX;
                        double centerX = canvasSize / 2.0;
                        double centerY = canvasSize / 2.0;
                        double imgW = bmp.PixelWidth * scale;
                        double imgH = bmp.PixelHeight * scale;
                        // left/top — координаты верхнего левого угла изображения
                        double left = Translate.X + centerX - imgW / 2;
                        // Example: a 200x100 image at scale 1.5 is 300x150; with Translate (0,
                        // 20), left = 0 + 150 − 150 = 0 and top = 20 + 150 − 75 = 95.
                        double top = Translate.Y + centerY - imgH / 2;
                        // Anything drawn outside the 300x300 target is cropped off.
                        dc.DrawImage(bmp, new Rect(left, top, imgW, imgH));
                    }
                }
                rtb.Render(drawingVisual);

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtb));
                using (var ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    var bytes = ms.ToArray();
                    ResultBase64 = "data:image/png;base64," + Convert.ToBase64String(bytes);
                    ResultImage = rtb;
                    // Setting DialogResult makes ShowDialog return true; if the window was not
                    // shown as a dialog it throws, and the catch reports the error.
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка сохранения: " + ex.Message);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the state check.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
    }
}
