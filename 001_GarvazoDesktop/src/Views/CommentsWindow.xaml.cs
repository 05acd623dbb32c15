/*
 * A window that lists and adds comments for one post. The constructor stores the post id, builds
 * an API client carrying the app-wide token when one is set, and starts loading. Sending posts the
 * text and then reloads the whole list, and Enter works as a send shortcut.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Garvazo.Desktop.Services;

namespace Garvazo.Desktop.Views
{
    public partial class CommentsWindow : Window
    {
        private readonly Guid _postId;
        private readonly ApiService _apiService;

        public CommentsWindow(Guid postId)
        {
            InitializeComponent();
            _postId = postId;
            _apiService = new ApiService();
            if (!string.IsNullOrEmpty(App.AuthToken))
                _apiService.SetToken(App.AuthToken);
            LoadComments();
        }

        /// <summary>
        /// Called from the constructor and again after each accepted send, so the list always
        /// mirrors what the server returns; fetch errors are caught here and shown in a message
        /// box.
        /// </summary>
        private async void LoadComments()
        {
            try
            {
                var comments = await _apiService.GetPostCommentsAsync(_postId);
                if (comments == null || comments.Count == 0)
                {
                    NoCommentsText.Visibility = Visibility.Visible;
                    CommentsItemsControl.ItemsSource = null;
                }
                else
                {
                    NoCommentsText.Visibility = Visibility.Collapsed;
                    CommentsItemsControl.ItemsSource = comments;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка загрузки комментариев: " + ex.Message);
            }
        }

        private async void SendComment_Click(object sender, RoutedEventArgs e)
        {
            var content = CommentTextBox.Text.Trim();
            if (string.IsNullOrEmpty(content)) return;

            var result = await _apiService.AddPostCommentAsync(_postId, content);
            // On a null result the typed text stays in the box and the list is not reloaded.
            if (result != null)
            {
                CommentTextBox.Text = "";
                LoadComments();
            }
        }

        private void CommentTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Left Shift suppresses sending; marking the key handled keeps Return from
            // reaching the text box.
            if (e.Key == Key.Return && !Keyboard.IsKeyDown(Key.LeftShift))
            {
                e.Handled = true;
                SendComment_Click(sender, e);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

    }
}
