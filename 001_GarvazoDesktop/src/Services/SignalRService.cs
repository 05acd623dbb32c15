using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Http.Connections;
using Garvazo.Desktop.Models;

namespace Garvazo.Desktop.Services;

/// <summary>
/// Wraps one hub connection; StartAsync replaces it, and every invoke method is a silent no-op
/// unless the connection is currently Connected.
/// </summary>
public class SignalRService : IAsyncDisposable
{
    private HubConnection? _hubConnection;
    private readonly string _hubUrl;
    private readonly string _token;
    private bool _disposed;

    // События
    public event Action? OnConnected;
    public event Action<string>? OnDisconnected;
    public event Action<string>? OnReconnecting;
    public event Action<string>? OnReconnected;
    public event Action<string>? OnConnectionError;

    public event Action<string, MessageDto>? OnMessageReceived;
    public event Action<string, string, bool>? OnTypingStatus;
    public event Action<string, string>? OnUserStatusChanged;
    public event Action<ChatDto>? OnNewChatCreated;
    public event Action<string>? OnMessageDelivered;
    public event Action<string>? OnMessageRead;

    public SignalRService(string hubUrl, string token)
    {
        _hubUrl = hubUrl;
        _token = token;
    }

    public bool IsConnected => _hubConnection?.State == HubConnectionState.Connected;

    public async Task StartAsync()
    {
        // Restarting tears down the previous connection first so two connections never raise the
        // same events.
        if (_hubConnection != null)
        {
            await StopAsync();
        }

        try
        {
            _hubConnection = new HubConnectionBuilder()
                .WithUrl(_hubUrl, options =>
                {
                    // The token is fixed at construction; a new token needs a new service
                    // instance.
                    options.AccessTokenProvider = () => Task.FromResult<string?>(_token);
                    // Long polling is allowed as a fallback when WebSockets cannot be negotiated.
                    options.Transports = HttpTransportType.WebSockets | HttpTransportType.LongPolling;
                })
                .WithAutomaticReconnect(new[] { TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10) })
                .Build();

            // Handlers must be registered before StartAsync so messages sent right after the
            // handshake are not missed.
            RegisterEvents();

            await _hubConnection.StartAsync();
            OnConnected?.Invoke();
        }
        catch (Exception ex)
        {
            // Subscribers are told of the failure, and the exception still reaches the caller.
            OnConnectionError?.Invoke(ex.Message);
            throw;
        }
    }

    private void RegisterEvents()
    {
        if (_hubConnection == null) return;

        _hubConnection.Closed += error =>
        {
            // Closed passes a null error on a normal stop, so a fixed text is sent instead.
            OnDisconnected?.Invoke(error?.Message ?? "Соединение закрыто");
            return Task.CompletedTask;
        };

        _hubConnection.Reconnecting += error =>
        {
            OnReconnecting?.Invoke(error?.Message ?? "Переподключение...");
            return Task.CompletedTask;
        };

        _hubConnection.Reconnected += connectionId =>
        {
            // The new connection id may be null; subscribers get an empty string then.
            OnReconnected?.Invoke(connectionId ?? "");
            return Task.CompletedTask;
        };

        // Hub callbacks run on a background thread, so UI subscribers must marshal to the
        // dispatcher themselves.
        _hubConnection.On<string, MessageDto>("ReceiveMessage", (chatId, message) =>
        {
            OnMessageReceived?.Invoke(chatId, message);
        });

        _hubConnection.On<string, string, bool>("TypingStatus", (chatId, userName, isTyping) =>
        {
            OnTypingStatus?.Invoke(chatId, userName, isTyping);
        });

        _hubConnection.On<string, string>("UserStatusChanged", (userId, status) =>
        {
            OnUserStatusChanged?.Invoke(userId, status);
        });

        _hubConnection.On<ChatDto>("NewChatCreated", (chat) =>
        {
            OnNewChatCreated?.Invoke(chat);
        });

        _hubConnection.On<string>("MessageDelivered", (messageId) =>
        {
            OnMessageDelivered?.Invoke(messageId);
        });

        _hubConnection.On<string>("MessageRead", (messageId) =>
        {
            OnMessageRead?.Invoke(messageId);
        });
    }

    public async Task JoinChatAsync(Guid chatId)
    {
        // When not connected the call is dropped without an error, so a join made while
        // reconnecting is lost.
        if (_hubConnection?.State == HubConnectionState.Connected)
            await _hubConnection.InvokeAsync("JoinChat", chatId.ToString());
    }

    public async Task LeaveChatAsync(Guid chatId)
    {
        if (_hubConnection?.State == HubConnectionState.Connected)
            await _hubConnection.InvokeAsync("LeaveChat", chatId.ToString());
    }

    public async Task SendTypingStatusAsync(Guid chatId, bool isTyping)
    {
        if (_hubConnection?.State == HubConnectionState.Connected)
            await _hubConnection.InvokeAsync("SendTypingStatus", chatId.ToString(), isTyping);
    }

    public async Task UpdateStatusAsync(string status)
    {
        if (_hubConnection?.State == HubConnectionState.Connected)
            await _hubConnection.InvokeAsync("UpdateStatus", status);
    }

    public async Task StopAsync()
    {
        if (_hubConnection != null)
        {
            // The connection is stopped before disposal and the field cleared so IsConnected and
            // the invoke methods see no connection.
            await _hubConnection.StopAsync();
            await _hubConnection.DisposeAsync();
            _hubConnection = null;
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (!_disposed)
        {
            await StopAsync();
            _disposed = true;
        }
        // There is no finalizer, so this only keeps derived types from needing one.
        GC.SuppressFinalize(this);
    }

    // Подтверждение доставки сообщения
    public async Task MarkMessageDeliveredAsync(Guid messageId)
    {
        if (_hubConnection?.State == HubConnectionState.Connected)
            await _hubConnection.InvokeAsync("MarkMessageDelivered", messageId.ToString());
    }

    // Подтверждение прочтения сообщения
    public async Task MarkMessageReadAsync(Guid messageId)
    {
        if (_hubConnection?.State == HubConnectionState.Connected)
            await _hubConnection.InvokeAsync("MarkMessageRead", messageId.ToString());
    }
}
