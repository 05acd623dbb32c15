// Stand-in for the maker's Mythetech.Framework: a component that consumes bus messages for its lifetime.
using Microsoft.AspNetCore.Components;

namespace Mythetech.Framework.Infrastructure.MessageBus;

/// <summary>
/// Subscribes itself when initialized and unsubscribes on dispose. Messages are handed to
/// <see cref="Consume(TMessage, CancellationToken)"/> on the renderer's context; the token is
/// cancelled when the component is disposed.
/// </summary>
public abstract class ComponentConsumer<TMessage> : ComponentBase, IConsumer<TMessage>, IDisposable
{
    private readonly CancellationTokenSource _disposed = new();

    [Inject]
    protected IMessageBus MessageBus { get; set; } = null!;

    protected override void OnInitialized()
    {
        MessageBus.Subscribe<TMessage>(this);
        base.OnInitialized();
    }

    Task IConsumer<TMessage>.Consume(TMessage message) =>
        InvokeAsync(() => Consume(message, _disposed.Token));

    protected abstract Task Consume(TMessage message, CancellationToken cancellationToken);

    public virtual void Dispose()
    {
        MessageBus?.Unsubscribe<TMessage>(this);
        _disposed.Cancel();
        GC.SuppressFinalize(this);
    }
}
