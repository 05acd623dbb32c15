/*
 * Dialog that collects a database schema and hands it back to whoever opened it. On start the
 * engine defaults to the first type provider's engine, and column types come from the provider
 * matching the chosen engine. Finish returns the model only when the name is non-blank and every
 * table is valid.
 */
using Garvazo.Components.Theme;
using Garvazo.Contracts.Database;
using Microsoft.AspNetCore.Components;
using MudBlazor;
namespace Garvazo.Components.Scaffolding;
public partial class SchemaWizard : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter]
    public IReadOnlyList<ISupportedTypeProvider> TypeProviders { get; set; } = [];
    private readonly SchemaWizardModel _model = new();
    private MudStepper _stepper = null!;
    private int _activeIndex = 0;
    private string? _error;
    protected override void OnInitialized()
    {
        if (TypeProviders.Count > 0)
        {
            _model.EngineType = TypeProviders[0].DatabaseType;
        }
    }
    private IReadOnlyList<string> GetSupportedTypes()
    {
        var provider = TypeProviders.FirstOrDefault(p => p.DatabaseType == _model.EngineType);
        // Yields an empty list when no provider matches the selected engine.
        return provider?.SupportedTypes ?? [];
    }
    private static string GetEngineLabel(DatabaseType type) => type switch
    {
        DatabaseType.Sqlite => "SQLite (In-Browser)",
        DatabaseType.Postgres => "PostgreSQL (PGlite)",
        _ => type.ToString()
    };
    private bool IsValid => !string.IsNullOrWhiteSpace(_model.DatabaseName)
        && _model.Tables.All(t => t.IsValid);
    private void AddTable()
    {
        _model.Tables.Add(new TableDefinitionModel());
    }
    private void RemoveTable(int index)
    {
        // At least one table always remains; removing the last one is ignored.
        if (_model.Tables.Count <= 1) return;
        _model.Tables.RemoveAt(index);
        // Pulls the active index back when it exceeds the table count, e.g. 3 becomes 2 after
        // going from three tables to two.
        if (_activeIndex > _model.Tables.Count)
            _activeIndex = _model.Tables.Count;
    }
    private void Cancel() => MudDialog.Cancel();
    private void Finish()
    {
        _error = null;
        if (!IsValid)
        {
            // Falls back to generic text when no table reports an error, such as when only the
            // database name is blank.
            _error = _model.Tables.Select(t => t.ValidationError).FirstOrDefault(e => e != null)
                ?? "Please fill in all required fields";
            return;
        }
        MudDialog.Close(DialogResult.Ok(_model));
    }
}
