using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.Data.Sqlite;
using MudBlazor;
using Npgsql;

namespace Garvazo.Components.Connections;

/// <summary>
/// Creates a connection, or edits the one named by the model's EditingConnectionId.
/// </summary>
public partial class ConnectionDialog
{
    private MudForm? _form;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private ConnectionState ConnectionState { get; set; } = null!;

    [Parameter] public ConnectionDialogModel Model { get; set; } = new();

    protected override void OnInitialized()
    {
        if (Model.Type == DatabaseType.Unknown)
            Model.Type = DatabaseType.Postgres;
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task Save()
    {
        if (_form == null)
            return;

        await _form.ValidateAsync();
        if (!_form.IsValid)
            return;

        var connection = new ConnectionModel
        {
            Id = Model.EditingConnectionId ?? Guid.NewGuid(),
            Name = Model.Name.Trim(),
            Type = Model.Type,
            ConnectionString = BuildConnectionString(),
            SaveCredentials = Model.SaveCredentials
        };

        await ConnectionState.SaveConnectionAsync(connection);
        MudDialog.Close(DialogResult.Ok(connection));
    }

    /// <summary>
    /// The host fields win over the raw connection string; a SQLite entry without '=' is a file path.
    /// </summary>
    private string BuildConnectionString()
    {
        if (Model.Type == DatabaseType.Sqlite)
            return Model.ConnectionString.Contains('=')
                ? Model.ConnectionString
                : new SqliteConnectionStringBuilder { DataSource = Model.ConnectionString.Trim() }.ConnectionString;

        if (string.IsNullOrWhiteSpace(Model.Host))
            return Model.ConnectionString;

        return new NpgsqlConnectionStringBuilder
        {
            Host = Model.Host.Trim(),
            Port = int.TryParse(Model.Port, out var port) ? port : 5432,
            Username = Model.Username,
            Password = string.IsNullOrEmpty(Model.Password) ? null : Model.Password,
            Database = "postgres"
        }.ConnectionString;
    }
}
