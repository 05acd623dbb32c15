// Stand-in for the maker's Mythetech.Framework: in-process message bus.
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mythetech.Framework.Infrastructure.MessageBus;

/// <summary>
/// Receives messages of one type from the bus.
/// </summary>
public interface IConsumer<TMessage>
{
    Task Consume(TMessage message);
}

/// <summary>
/// Delivers published messages to subscribed instances and to registered consumer classes.
/// </summary>
public interface IMessageBus
{
    Task PublishAsync<TMessage>(TMessage message);

    void Subscribe<TMessage>(IConsumer<TMessage> consumer);

    void Unsubscribe<TMessage>(IConsumer<TMessage> consumer);
}

/// <summary>
/// Consumer classes found by <see cref="MessageBusRegistrationExtensions.AddMessageBus"/>, by message type.
/// </summary>
public sealed class ConsumerTypeRegistry
{
    internal Dictionary<Type, List<Type>> ByMessage { get; } = new();
}

/// <summary>
/// Delivers each message to every subscriber in turn; a failing consumer is logged and skipped.
/// </summary>
public class InMemoryMessageBus(IServiceProvider services, ConsumerTypeRegistry registry, ILogger<InMemoryMessageBus>? logger = null) : IMessageBus
{
    private readonly Dictionary<Type, List<object>> _subscribers = new();

    public async Task PublishAsync<TMessage>(TMessage message)
    {
        List<IConsumer<TMessage>> targets;
        lock (_subscribers)
        {
            targets = _subscribers.TryGetValue(typeof(TMessage), out var subscribed)
                ? subscribed.Cast<IConsumer<TMessage>>().ToList()
                : [];
        }

        if (registry.ByMessage.TryGetValue(typeof(TMessage), out var consumerTypes))
        {
            foreach (var type in consumerTypes)
            {
                try
                {
                    targets.Add((IConsumer<TMessage>)services.GetRequiredService(type));
                }
                catch (Exception ex)
                {
                    Report(ex, type, typeof(TMessage));
                }
            }
        }

        foreach (var consumer in targets.Distinct())
        {
            try
            {
                await consumer.Consume(message);
            }
            catch (Exception ex)
            {
                Report(ex, consumer.GetType(), typeof(TMessage));
            }
        }
    }

    public void Subscribe<TMessage>(IConsumer<TMessage> consumer)
    {
        lock (_subscribers)
        {
            if (!_subscribers.TryGetValue(typeof(TMessage), out var list))
            {
                _subscribers[typeof(TMessage)] = list = [];
            }

            if (!list.Contains(consumer))
            {
                list.Add(consumer);
            }
        }
    }

    public void Unsubscribe<TMessage>(IConsumer<TMessage> consumer)
    {
        lock (_subscribers)
        {
            if (_subscribers.TryGetValue(typeof(TMessage), out var list))
            {
                list.Remove(consumer);
            }
        }
    }

    private void Report(Exception ex, Type consumer, Type message)
    {
        if (logger is null)
        {
            Console.Error.WriteLine($"{consumer.Name} failed to consume {message.Name}: {ex}");
            return;
        }

        logger.LogError(ex, "{Consumer} failed to consume {Message}", consumer.Name, message.Name);
    }
}

/// <summary>
/// Registers the message bus.
/// </summary>
public static class MessageBusRegistrationExtensions
{
    /// <summary>
    /// Registers the bus as a singleton and every consumer class in <paramref name="assemblies"/>
    /// that is not a component (components subscribe themselves) as a singleton the bus delivers to.
    /// </summary>
    public static IServiceCollection AddMessageBus(this IServiceCollection services, params Assembly[] assemblies)
    {
        var registry = services.FirstOrDefault(d => d.ServiceType == typeof(ConsumerTypeRegistry))?.ImplementationInstance as ConsumerTypeRegistry;
        if (registry is null)
        {
            registry = new ConsumerTypeRegistry();
            services.AddSingleton(registry);
            services.AddSingleton<IMessageBus, InMemoryMessageBus>();
        }

        var consumerTypes = assemblies.Distinct().SelectMany(a => a.GetTypes())
            .Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false } && !typeof(IComponent).IsAssignableFrom(t));

        foreach (var type in consumerTypes)
        {
            var messageTypes = type.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>))
                .Select(i => i.GetGenericArguments()[0])
                .ToList();
            if (messageTypes.Count == 0)
            {
                continue;
            }

            if (services.All(d => d.ServiceType != type))
            {
                services.AddSingleton(type);
            }

            foreach (var messageType in messageTypes)
            {
                if (!registry.ByMessage.TryGetValue(messageType, out var list))
                {
                    registry.ByMessage[messageType] = list = [];
                }

                if (!list.Contains(type))
                {
                    list.Add(type);
                }
            }
        }

        return services;
    }
}
