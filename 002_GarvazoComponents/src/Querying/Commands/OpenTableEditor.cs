namespace Garvazo.Components.Querying.Commands;

/// <summary>
/// Opens the table's rows in an editable result grid.
/// </summary>
public record OpenTableEditor(Guid ConnectionId, string DatabaseName, string Schema, string TableName);
