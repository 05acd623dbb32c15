using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Connections.Events;
using Garvazo.Components.Shared.Dialogs;
using Garvazo.Components.Shared.Dialogs.Commands;
using Garvazo.Components.Shared.Snackbar.Commands;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Connections.Consumers;

/// <summary>
/// Opens the connection dialogs and refreshes the tree after a database is created.
/// </summary>
public class ConnectionCommandConsumer : IConsumer<PromptCreateConnection>, IConsumer<DeleteConnection>, IConsumer<DatabaseCreated>
{
    private readonly ConnectionState _connectionState;
    private readonly IMessageBus _messageBus;

    public ConnectionCommandConsumer(ConnectionState connectionState, IMessageBus messageBus)
    {
        _connectionState = connectionState;
        _messageBus = messageBus;
    }

    public Task Consume(PromptCreateConnection message)
    {
        var parameters = new DialogParameters<ConnectionDialog> { { x => x.Model, message.Model ?? new ConnectionDialogModel() } };
        var title = message.Model?.EditingConnectionId != null ? "Edit Connection" : "New Connection";
        return _messageBus.PublishAsync(new ShowDialog(typeof(ConnectionDialog), title, GarvazoDialogs.CreateDefaultOptions(MaxWidth.Small), parameters));
    }

    public Task Consume(DeleteConnection message)
    {
        var connection = _connectionState.GetConnection(message.ConnectionId);
        if (connection == null)
            return Task.CompletedTask;

        var parameters = new DialogParameters<DeleteConnectionDialog>
        {
            { x => x.ConnectionId, connection.Id },
            { x => x.ConnectionName, connection.Name }
        };
        return _messageBus.PublishAsync(new ShowDialog(typeof(DeleteConnectionDialog), "Delete Connection", GarvazoDialogs.CreateDefaultOptions(MaxWidth.Small), parameters));
    }

    public async Task Consume(DatabaseCreated message)
    {
        await _connectionState.RefreshDatabaseAsync(message.Connection);
        await _messageBus.PublishAsync(new ExpandDatabase(message.DatabaseName));
        await _messageBus.PublishAsync(new AddNotification($"Database {message.DatabaseName} created", Severity.Success));
    }
}
