/*
 * Shows one user's profile in a window: the constructor stores the given user and at once fills
 * the header, info fields and avatar from it, then fills the media area. The avatar bitmap comes
 * from AvatarHelper.LoadFromBase64 applied to the user's AvatarUrl, with initials as the fallback.
 * Two tab buttons switch between the info and media panels by swapping visibility and recoloring
 * themselves, and the window can be dragged with the left mouse button.
 */
using Garvazo.Desktop.Helpers;
using Garvazo.Desktop.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Garvazo.Desktop.Views
{
    public partial class ProfileWindow : Window
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards.
        /// </summary>
        private readonly UserDto _user;

        public ProfileWindow(UserDto user)
        {
            // InitializeComponent must run first, since LoadUserData writes to the named elements
            // it creates.
            InitializeComponent();
            _user = user;
            LoadUserData();
        }

        private void LoadUserData()
        {
            UsernameText.Text = _user.Username ?? "Не указано";
            StatusRun.Text = AvatarHelper.GetStatusText(_user.Status);

            // Информация
            PhoneField.Value = _user.PhoneNumber ?? "Не указан";
            EmailField.Value = _user.Email ?? "Не указан";
            IdField.Value = _user.Id.ToString();
            // An empty bio counts as missing too, unlike phone and email, which fall back only on
            // null.
            BioField.Value = string.IsNullOrEmpty(_user.Bio) ? "Не указано" : _user.Bio;
            // Gives the bio box a taller value area (60 instead of the 36 default) for multi-line
            // text.
            BioField.MinHeight = 60;

            // Аватар
            ProfileAvatarInitials.Text = AvatarHelper.GetInitials(_user.Username);

            var avatarBitmap = AvatarHelper.LoadFromBase64(_user.AvatarUrl);
            // When no bitmap comes back, the image is collapsed and the initials set above are
            // shown instead; exactly one of the two is visible either way.
            if (avatarBitmap != null)
            {
                ProfileAvatarImage.Source = avatarBitmap;
                ProfileAvatarImage.Visibility = Visibility.Visible;
                ProfileAvatarInitials.Visibility = Visibility.Collapsed;
            }
            else
            {
                ProfileAvatarImage.Visibility = Visibility.Collapsed;
                ProfileAvatarInitials.Visibility = Visibility.Visible;
            }

            // Медиа (заглушка)
            LoadMediaPlaceholder();
        }

        private void LoadMediaPlaceholder()
        {
            // Clearing first means repeated calls leave a single message rather than stacking
            // copies.
            MediaWrap.Children.Clear();

            var placeholderText = new TextBlock
            {
                Text = "🖼️ Фотографии из чатов появятся здесь.\nФункция в разработке.",
                Foreground = Brushes.Gray,
                FontSize = 12,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(10, 30, 10, 0)
            };

            MediaWrap.Children.Add(placeholderText);
        }

        /// <summary>
        /// Adds a 100-pixel square tile showing the thumbnail; clicking it opens a modal 800 by 600
        /// viewer with the full-size image on black.
        /// </summary>
        private void AddMediaItem(string thumbnailUrl, string fullUrl)
        {
            var item = new Border
            {
                Width = 100,
                Height = 100,
                Margin = new Thickness(3),
                CornerRadius = new CornerRadius(6),
                Background = Brushes.Transparent,
                Cursor = Cursors.Hand,
                ClipToBounds = true
            };

            var img = new Image
            {
                Stretch = Stretch.UniformToFill,
                Width = 100,
                Height = 100
            };

            // If building the URI or bitmap throws, the catch leaves the tile in place with no
            // image.
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(thumbnailUrl);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                img.Source = bitmap;
            }
            catch
            {
            }

            item.Child = img;

            item.MouseLeftButtonUp += (s, e) =>
            {
                var viewer = new Window
                {
                    Title = "Просмотр",
                    Width = 800,
                    Height = 600,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = new Image
                    {
                        Source = new BitmapImage(new Uri(fullUrl)),
                        Stretch = Stretch.Uniform
                    },
                    Background = Brushes.Black,
                    WindowStyle = WindowStyle.ToolWindow
                };
                viewer.ShowDialog();
            };

            MediaWrap.Children.Add(item);
        }

        private void TabInfo_Click(object sender, RoutedEventArgs e)
        {
            // The active tab gets the blue background and white text while the other goes
            // transparent with gray text; TabMedia_Click mirrors this.
            TabInfo.Background = new SolidColorBrush(Color.FromRgb(0, 122, 204));
            TabInfo.Foreground = Brushes.White;

            TabMedia.Background = Brushes.Transparent;
            TabMedia.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));

            InfoPanel.Visibility = Visibility.Visible;
            MediaPanel.Visibility = Visibility.Collapsed;
        }

        private void TabMedia_Click(object sender, RoutedEventArgs e)
        {
            TabMedia.Background = new SolidColorBrush(Color.FromRgb(0, 122, 204));
            TabMedia.Foreground = Brushes.White;

            TabInfo.Background = Brushes.Transparent;
            TabInfo.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));

            InfoPanel.Visibility = Visibility.Collapsed;
            MediaPanel.Visibility = Visibility.Visible;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is not down, so the state is checked before
            // starting the drag.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
