using Garvazo.Desktop.Helpers;
using Garvazo.Desktop.Models;
using Garvazo.Desktop.Services;
using Garvazo.Desktop.Views;
using Garvazo.Properties;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Garvazo.Desktop
{
    /// <summary>
    /// The main window after sign-in: the user's chats and channels, the open chat's messages and
    /// the chosen channel's posts.
    /// </summary>
    public partial class ChatWindow : Window
    {
        private const string CustomSettingsKey = "CustomSettings";

        private readonly ApiService _apiService = new();
        private readonly StorageService _storage = new();
        private readonly ObservableCollection<ChatDto> _chats = new();
        /// <summary>
        /// MessageDto items, each new local day preceded by a DateSeparatorItem.
        /// </summary>
        private readonly ObservableCollection<object> _messages = new();
        private readonly CustomSettings _customSettings;
        private SignalRService? _signalR;
        private ChatDto? _currentChat;
        private ChannelDto? _currentChannel;

        public ChatWindow()
        {
            InitializeComponent();
            _apiService.SetToken(App.AuthToken);
            UserNameText.Text = App.CurrentUser?.Username;
            ChatsList.ItemsSource = _chats;
            MessagesList.ItemsSource = _messages;
            _customSettings = _storage.LoadSetting<CustomSettings>(CustomSettingsKey) ?? new CustomSettings();
            ApplyBackground();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var chat in await _apiService.GetChatsAsync() ?? new())
                    _chats.Add(chat);
                ChannelsList.ItemsSource = await _apiService.GetChannelsAsync();

                _signalR = new SignalRService(Settings.Default.HubUrl, App.AuthToken ?? "");
                // Hub callbacks arrive on a background thread.
                _signalR.OnMessageReceived += (chatId, message) => Dispatcher.Invoke(() =>
                {
                    if (_currentChat?.Id.ToString() == chatId)
                        AddMessage(message);
                });
                _signalR.OnNewChatCreated += chat => Dispatcher.Invoke(() => _chats.Add(chat));
                _signalR.OnReconnecting += text => Dispatcher.Invoke(() => StatusText.Text = text);
                _signalR.OnDisconnected += text => Dispatcher.Invoke(() => StatusText.Text = text);
                _signalR.OnReconnected += _ => Dispatcher.Invoke(RejoinChat);
                await _signalR.StartAsync();
                RejoinChat();
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Ошибка: {ex.Message}";
            }
        }

        /// <summary>
        /// A new hub connection is in no chat group, and a join asked for before it connected was
        /// dropped, so the open chat is joined again.
        /// </summary>
        private async void RejoinChat()
        {
            StatusText.Text = "";
            try
            {
                if (_signalR != null && _currentChat != null)
                    await _signalR.JoinChatAsync(_currentChat.Id);
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Ошибка: {ex.Message}";
            }
        }

        private async void Window_Closed(object? sender, EventArgs e)
        {
            if (_signalR != null)
                await _signalR.DisposeAsync();
        }

        private async void ChatsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ChatsList.SelectedItem is not ChatDto chat) return;
            var previous = _currentChat;
            // Set before the draft is put in the box, so TextChanged saves it under this chat.
            _currentChat = chat;
            _currentChannel = null;
            ChannelsList.SelectedItem = null;
            MessageInput.Text = _storage.LoadDraft(chat.Id) ?? "";
            ShowPosts(false);

            try
            {
                if (_signalR != null)
                {
                    if (previous != null)
                        await _signalR.LeaveChatAsync(previous.Id);
                    await _signalR.JoinChatAsync(chat.Id);
                }
                var messages = await _apiService.GetMessagesAsync(chat.Id);
                if (_currentChat != chat) return;
                // A message received while loading is in the history too; AddMessage skips repeats.
                _messages.Clear();
                foreach (var message in messages ?? new())
                    AddMessage(message);
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Ошибка: {ex.Message}";
            }
        }

        private async void ChannelsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ChannelsList.SelectedItem is not ChannelDto channel) return;
            if (_signalR != null && _currentChat != null)
                await _signalR.LeaveChatAsync(_currentChat.Id);
            _currentChat = null;
            _currentChannel = channel;
            ChatsList.SelectedItem = null;
            ShowPosts(true);
            await LoadPostsAsync();
        }

        private async void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = SearchBox.Text.Trim();
            SearchResults.ItemsSource = null;
            SearchResults.Visibility = Visibility.Collapsed;
            if (text.Length == 0) return;

            try
            {
                var found = await _apiService.SearchAsync(text);
                // An answer to text typed over meanwhile is dropped.
                if (found == null || SearchBox.Text.Trim() != text) return;
                // Only people and channels can be opened from here.
                var items = found.Users.Concat(found.Channels).ToList();
                SearchResults.ItemsSource = items;
                SearchResults.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Ошибка: {ex.Message}";
            }
        }

        /// <summary>
        /// A user opens the private chat with him, created when the two have none; a channel opens
        /// as if chosen in the Channels tab.
        /// </summary>
        private async void SearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SearchResults.SelectedItem is not SearchItem item) return;
            SearchBox.Text = "";

            try
            {
                if (item.Type == "channel")
                {
                    // Reloaded, as the channel may be newer than the list.
                    var channels = await _apiService.GetChannelsAsync();
                    ChannelsList.ItemsSource = channels;
                    ChannelsTab.IsSelected = true;
                    ChannelsList.SelectedItem = channels?.FirstOrDefault(c => c.Id == item.Id);
                    return;
                }
                var chat = await _apiService.CreateChatAsync(item.Username);
                if (chat == null)
                {
                    StatusText.Text = "Чат не открыт";
                    return;
                }
                var listed = _chats.FirstOrDefault(c => c.Id == chat.Id);
                if (listed == null)
                    _chats.Add(listed = chat);
                ChatsTab.IsSelected = true;
                ChatsList.SelectedItem = listed;
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Ошибка: {ex.Message}";
            }
        }

        private async Task LoadPostsAsync()
        {
            if (_currentChannel == null) return;
            try
            {
                PostsList.ItemsSource = await _apiService.GetChannelPostsAsync(_currentChannel.Id);
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Ошибка: {ex.Message}";
            }
        }

        private async void Comments_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is not ChannelPostDto post) return;
            new CommentsWindow(post.Id) { Owner = this }.ShowDialog();
            // Comments added in the window change the post's count.
            await LoadPostsAsync();
        }

        private void ShowPosts(bool posts)
        {
            PostsPanel.Visibility = posts ? Visibility.Visible : Visibility.Collapsed;
            MessagesList.Visibility = posts ? Visibility.Collapsed : Visibility.Visible;
            InputPanel.Visibility = posts ? Visibility.Collapsed : Visibility.Visible;
        }

        private void AddMessage(MessageDto message)
        {
            if (_messages.OfType<MessageDto>().Any(m => m.Id == message.Id)) return;
            var day = message.CreatedAt.ToLocalTime().Date;
            if (_messages.LastOrDefault() is not MessageDto last || last.CreatedAt.ToLocalTime().Date != day)
                _messages.Add(new DateSeparatorItem(day));
            _messages.Add(message);
            MessagesList.ScrollIntoView(message);
        }

        private void MessageInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_currentChat != null)
                _storage.SaveDraft(_currentChat.Id, MessageInput.Text);
        }

        private async void Send_Click(object sender, RoutedEventArgs e)
        {
            var chat = _currentChat;
            var content = MessageInput.Text.Trim();
            if (chat == null || string.IsNullOrEmpty(content)) return;

            try
            {
                var message = await _apiService.SendMessageAsync(chat.Id, content);
                if (message == null)
                {
                    StatusText.Text = "Сообщение не отправлено";
                    return;
                }
                _storage.DeleteDraft(chat.Id);
                // The box holds another chat's draft if the user switched chats meanwhile.
                if (_currentChat == chat)
                {
                    MessageInput.Text = "";
                    AddMessage(message);
                }
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Ошибка: {ex.Message}";
            }
        }

        private void Profile_Click(object sender, RoutedEventArgs e)
        {
            if (App.CurrentUser != null)
                new ProfileWindow(App.CurrentUser) { Owner = this }.ShowDialog();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow { Owner = this }.ShowDialog();
        }

        private void Background_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Image files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg" };
            if (dialog.ShowDialog() != true) return;

            var editor = new ImageEditorWindow(dialog.FileName, ImageEditorMode.Background) { Owner = this };
            if (editor.ShowDialog() != true) return;

            // The edited picture is kept as its PNG data URL.
            _customSettings.ChatBackground.Type = "image";
            _customSettings.ChatBackground.ImagePath = editor.ResultBase64;
            _storage.SaveSetting(CustomSettingsKey, _customSettings);
            ApplyBackground();
        }

        private void ApplyBackground()
        {
            var background = _customSettings.ChatBackground;
            try
            {
                ChatArea.Background = (Brush)new BrushConverter().ConvertFromString(background.Color)!;
            }
            catch (FormatException)
            {
                ChatArea.Background = Brushes.Black;
            }
            BackgroundImage.Source = background.Type == "image" ? AvatarHelper.LoadFromBase64(background.ImagePath) : null;
            BackgroundImage.Opacity = background.Opacity;
        }
    }
}
