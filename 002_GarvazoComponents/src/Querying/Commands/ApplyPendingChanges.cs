using Garvazo.Components.Querying.Editing;
using Garvazo.Contracts.Queries.Editing;

namespace Garvazo.Components.Querying.Commands;

/// <summary>
/// Writes the edit state's pending changes to the table the result was read from.
/// </summary>
public record ApplyPendingChanges(EditState EditState, EditableQueryResult EditableResult);
