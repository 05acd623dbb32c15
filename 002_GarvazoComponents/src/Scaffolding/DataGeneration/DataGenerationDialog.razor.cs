/*
 * Renders a MudBlazor dialog by hand-building its render tree, where the user picks a row count
 * and a value generator per column, then inserts generated rows into a table through
 * DataGenerationService. OnInitialized copies the parameters into _model and creates one
 * ColumnGeneratorBinding per column with a suggested generator. BuildRenderTree draws the model,
 * and the numeric field, selects and option inputs write straight back into _model and its
 * bindings through EventCallbacks. The Generate button runs GenerateAsync, which hands the model,
 * provider, connection string and a progress reporter to the service. The _generating, _progress,
 * _error and _success fields decide which progress, alert and button states the next render shows.
 */
using Garvazo.Contracts.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Garvazo.Components.Theme;

namespace Garvazo.Components.Scaffolding.DataGeneration;

/// <summary>
/// Dialog for configuring and running data generation for a table.
/// </summary>
public class DataGenerationDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the hosting dialog service; Cancel uses a null-conditional call, so when the
    /// component is rendered outside a dialog, closing does nothing.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// TableName, Schema and Database are copied into _model once in OnInitialized, so later
    /// parameter changes reach the title but not the model the service receives.
    /// </summary>
    [Parameter, EditorRequired]
    public string TableName { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Schema { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Database { get; set; } = string.Empty;

    /// <summary>
    /// Read only in OnInitialized to build the bindings; changing it after the first render does
    /// not add or remove rows in the table.
    /// </summary>
    [Parameter, EditorRequired]
    public List<ColumnInfo> Columns { get; set; } = new();

    /// <summary>
    /// The null! default means the host must pass a provider; it is forwarded unchanged to the
    /// service on every run.
    /// </summary>
    [Parameter, EditorRequired]
    public IDatabaseProvider Provider { get; set; } = null!;

    [Parameter, EditorRequired]
    public string ConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// Holds everything the user edits and everything the service reads; the reference is readonly
    /// but its RowCount and bindings are mutated by the input callbacks.
    /// </summary>
    private readonly DataGenerationModel _model = new();
    /// <summary>
    /// Created per dialog instance rather than injected, so each open dialog has its own service
    /// object.
    /// </summary>
    private readonly DataGenerationService _service = new();
    private bool _generating;
    /// <summary>
    /// Latest row count reported by the service during a run, shown against _model.RowCount in the
    /// progress bar and text.
    /// </summary>
    private int _progress;
    /// <summary>
    /// Message of the last failed run; cleared at the start of each new run, so only the most
    /// recent failure is shown.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Set only after the service call completes without throwing; it is also the value Cancel
    /// returns to the dialog caller.
    /// </summary>
    private bool _success;

    /// <summary>
    /// Sequence numbers are constant literals so Blazor's diff can match frames between renders;
    /// inside the column loop every row reuses the same numbers, so rows are matched by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, nameof(MudBlazor.MudDialog.Class), "data-generation-dialog");
        // The title fragment shows an icon and the table name, e.g. "Generate Data: Orders" for
        // TableName "Orders".
        builder.AddAttribute(2, nameof(MudBlazor.MudDialog.TitleContent), (RenderFragment)(title =>
        {
            title.OpenComponent<MudStack>(3);
            title.AddComponentParameter(4, nameof(MudStack.Row), true);
            title.AddComponentParameter(5, nameof(MudStack.AlignItems), AlignItems.Center);
            title.AddComponentParameter(6, nameof(MudStack.Spacing), 2);
            title.AddAttribute(7, nameof(MudStack.ChildContent), (RenderFragment)(inner =>
            {
                inner.OpenComponent<MudIcon>(8);
                inner.AddComponentParameter(9, nameof(MudIcon.Icon), GarvazoIcons.Add);
                inner.CloseComponent();

                inner.OpenComponent<MudText>(11);
                inner.AddComponentParameter(12, nameof(MudText.Typo), Typo.h6);
                inner.AddAttribute(13, nameof(MudText.ChildContent), (RenderFragment)(text =>
                {
                    text.AddContent(14, "Generate Data: ");
                    text.AddContent(15, TableName);
                }));
                inner.CloseComponent();
            }));
            title.CloseComponent();
        }));

        builder.AddAttribute(16, nameof(MudBlazor.MudDialog.DialogContent), (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(17);
            content.AddComponentParameter(18, nameof(MudStack.Spacing), 3);
            content.AddAttribute(19, nameof(MudStack.ChildContent), (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudNumericField<int>>(20);
                stack.AddComponentParameter(21, nameof(MudNumericField<int>.Label), "Number of Rows");
                stack.AddComponentParameter(22, nameof(MudNumericField<int>.Variant), Variant.Outlined);
                stack.AddComponentParameter(23, nameof(MudNumericField<int>.Min), 1);
                stack.AddComponentParameter(24, nameof(MudNumericField<int>.Max), 10000);
                // Value and ValueChanged together give two-way binding on RowCount; Min 1 and Max
                // 10000 bound what the field accepts.
                stack.AddComponentParameter(25, nameof(MudNumericField<int>.Value), _model.RowCount);
                stack.AddComponentParameter(26, nameof(MudNumericField<int>.ValueChanged),
                    EventCallback.Factory.Create<int>(this, value => _model.RowCount = value));
                stack.CloseComponent();

                stack.OpenComponent<MudText>(28);
                stack.AddComponentParameter(29, nameof(MudText.Typo), Typo.subtitle2);
                stack.AddAttribute(30, nameof(MudText.ChildContent), (RenderFragment)(text =>
                {
                    text.AddContent(31, "Column Generators");
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudSimpleTable>(33);
                stack.AddComponentParameter(34, nameof(MudSimpleTable.Dense), true);
                stack.AddComponentParameter(35, nameof(MudSimpleTable.Hover), true);
                stack.AddComponentParameter(36, nameof(MudSimpleTable.Bordered), true);
                stack.AddAttribute(37, nameof(MudSimpleTable.ChildContent), (RenderFragment)(table =>
                {
                    // The header is static markup because it never changes; the body rows are
                    // built per binding below.
                    table.AddMarkupContent(38, "<thead><tr><th>Column</th><th>Type</th><th>Generator</th><th>Options</th></tr></thead>");
                    table.OpenElement(39, "tbody");
                    // Bindings are visited in the order OnInitialized added them, which is the
                    // order of the Columns parameter.
                    foreach (var binding in _model.ColumnGenerators)
                    {
                        table.OpenElement(40, "tr");
                        // Identity rows get a disabled look; other rows get an empty class value.
                        table.AddAttribute(41, "class", binding.Column.IsIdentity ? "mud-text-disabled" : "");

                        table.OpenElement(42, "td");
                        table.OpenComponent<MudStack>(43);
                        table.AddComponentParameter(44, nameof(MudStack.Row), true);
                        table.AddComponentParameter(45, nameof(MudStack.AlignItems), AlignItems.Center);
                        table.AddComponentParameter(46, nameof(MudStack.Spacing), 1);
                        table.AddAttribute(47, nameof(MudStack.ChildContent), (RenderFragment)(cell =>
                        {
                            // Primary key columns get a key icon before the name; other columns
                            // show the name alone.
                            if (binding.Column.IsPrimaryKey)
                            {
                                cell.OpenComponent<MudIcon>(48);
                                cell.AddComponentParameter(49, nameof(MudIcon.Icon), GarvazoIcons.Key);
                                cell.AddComponentParameter(50, nameof(MudIcon.Size), Size.Small);
                                cell.AddComponentParameter(51, nameof(MudIcon.Color), Color.Warning);
                                cell.CloseComponent();
                            }

                            cell.OpenComponent<MudText>(52);
                            cell.AddComponentParameter(53, nameof(MudText.Typo), Typo.body2);
                            cell.AddAttribute(54, nameof(MudText.ChildContent), (RenderFragment)(text =>
                            {
                                text.AddContent(55, binding.Column.Name);
                            }));
                            cell.CloseComponent();
                        }));
                        table.CloseComponent();
                        table.CloseElement();

                        table.OpenElement(57, "td");
                        table.OpenComponent<MudText>(58);
                        table.AddComponentParameter(59, nameof(MudText.Typo), Typo.body2);
                        table.AddComponentParameter(60, nameof(MudText.Class), "mud-text-secondary");
                        table.AddAttribute(61, nameof(MudText.ChildContent), (RenderFragment)(text =>
                        {
                            text.AddContent(62, binding.Column.DataType);
                        }));
                        table.CloseComponent();
                        table.CloseElement();

                        table.OpenElement(64, "td");
                        // Identity columns get no generator picker, since the database fills them;
                        // their binding's generator is also ignored by the options cell and by
                        // HasActiveGenerators.
                        if (binding.Column.IsIdentity)
                        {
                            table.OpenComponent<MudText>(65);
                            table.AddComponentParameter(66, nameof(MudText.Typo), Typo.body2);
                            table.AddComponentParameter(67, nameof(MudText.Class), "mud-text-secondary");
                            table.AddAttribute(68, nameof(MudText.ChildContent), (RenderFragment)(text =>
                            {
                                text.AddContent(69, "Auto (identity)");
                            }));
                            table.CloseComponent();
                        }
                        else
                        {
                            table.OpenComponent<MudSelect<IDataGenerator>>(70);
                            table.AddComponentParameter(71, nameof(MudSelect<IDataGenerator>.Variant), Variant.Outlined);
                            table.AddComponentParameter(72, nameof(MudSelect<IDataGenerator>.Margin), Margin.Dense);
                            table.AddComponentParameter(73, nameof(MudSelect<IDataGenerator>.Dense), true);
                            table.AddComponentParameter(74, nameof(MudSelect<IDataGenerator>.Style), "min-width: 160px;");
                            // The select shows the binding's current generator, which starts as
                            // the one OnInitialized suggested.
                            table.AddComponentParameter(75, nameof(MudSelect<IDataGenerator>.Value), binding.Generator);
                            table.AddComponentParameter(76, nameof(MudSelect<IDataGenerator>.ValueChanged),
                                EventCallback.Factory.Create<IDataGenerator>(this, value => binding.Generator = value));
                            table.AddAttribute(77, nameof(MudSelect<IDataGenerator>.ChildContent), (RenderFragment)(select =>
                            {
                                // The list of compatible generators is recomputed for every row on
                                // every render from the column's data type.
                                foreach (var gen in GetCompatibleGenerators(binding.Column.DataType))
                                {
                                    select.OpenComponent<MudSelectItem<IDataGenerator>>(78);
                                    select.AddComponentParameter(79, nameof(MudSelectItem<IDataGenerator>.Value), gen);
                                    select.AddAttribute(80, nameof(MudSelectItem<IDataGenerator>.ChildContent), (RenderFragment)(item =>
                                    {
                                        item.AddContent(81, gen.Name);
                                    }));
                                    select.CloseComponent();
                                }
                            }));
                            table.CloseComponent();
                        }
                        table.CloseElement();

                        table.OpenElement(83, "td");
                        // The options cell stays empty for identity columns and for columns with
                        // no generator; otherwise the generator-specific inputs are rendered.
                        if (binding.Generator != null && !binding.Column.IsIdentity)
                        {
                            table.AddContent(84, RenderGeneratorOptions(binding));
                        }
                        table.CloseElement();

                        table.CloseElement();
                    }
                    table.CloseElement();
                }));
                stack.CloseComponent();

                // Shown only during a run; Max is the row count, so with RowCount 500 and 250
                // reported the bar is half full and the text reads "250 / 500 rows".
                if (_generating)
                {
                    stack.OpenComponent<MudStack>(85);
                    stack.AddComponentParameter(86, nameof(MudStack.Spacing), 1);
                    stack.AddAttribute(87, nameof(MudStack.ChildContent), (RenderFragment)(inner =>
                    {
                        inner.OpenComponent<MudProgressLinear>(88);
                        inner.AddComponentParameter(89, nameof(MudProgressLinear.Value), (double)_progress);
                        inner.AddComponentParameter(90, nameof(MudProgressLinear.Max), (double)_model.RowCount);
                        inner.AddComponentParameter(91, nameof(MudProgressLinear.Color), Color.Primary);
                        inner.CloseComponent();

                        inner.OpenComponent<MudText>(93);
                        inner.AddComponentParameter(94, nameof(MudText.Typo), Typo.button);
                        inner.AddComponentParameter(95, nameof(MudText.Align), Align.Center);
                        inner.AddAttribute(96, nameof(MudText.ChildContent), (RenderFragment)(text =>
                        {
                            text.AddContent(97, _progress);
                            text.AddContent(98, " / ");
                            text.AddContent(99, _model.RowCount);
                            text.AddMarkupContent(100, " rows");
                        }));
                        inner.CloseComponent();
                    }));
                    stack.CloseComponent();
                }

                // The alert shows only the exception's Message; stack traces are not shown.
                if (_error != null)
                {
                    stack.OpenComponent<MudAlert>(101);
                    stack.AddComponentParameter(102, nameof(MudAlert.Severity), Severity.Error);
                    stack.AddComponentParameter(103, nameof(MudAlert.Dense), true);
                    stack.AddAttribute(104, nameof(MudAlert.ChildContent), (RenderFragment)(alert =>
                    {
                        alert.AddContent(105, _error);
                    }));
                    stack.CloseComponent();
                }

                // The count shown is _model.RowCount read at render time, not a count returned by
                // the service.
                if (_success)
                {
                    stack.OpenComponent<MudAlert>(106);
                    stack.AddComponentParameter(107, nameof(MudAlert.Severity), Severity.Success);
                    stack.AddComponentParameter(108, nameof(MudAlert.Dense), true);
                    stack.AddAttribute(109, nameof(MudAlert.ChildContent), (RenderFragment)(alert =>
                    {
                        alert.AddMarkupContent(110, "Successfully generated ");
                        alert.AddContent(111, _model.RowCount);
                        alert.AddMarkupContent(112, " rows");
                    }));
                    stack.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));

        builder.AddAttribute(113, nameof(MudBlazor.MudDialog.DialogActions), (RenderFragment)(actions =>
        {
            // Cancel is disabled while a run is in progress, so the dialog cannot be closed
            // through this button mid-generation.
            actions.OpenComponent<MudButton>(114);
            actions.AddComponentParameter(115, nameof(MudButton.OnClick),
                EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddComponentParameter(116, nameof(MudButton.Disabled), _generating);
            actions.AddAttribute(117, nameof(MudButton.ChildContent), (RenderFragment)(button =>
            {
                button.AddContent(118, "Cancel");
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudSpacer>(120);
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(122);
            actions.AddComponentParameter(123, nameof(MudButton.Color), Color.Primary);
            actions.AddComponentParameter(124, nameof(MudButton.Variant), Variant.Filled);
            // Generate is disabled during a run and when no non-identity column has a generator,
            // e.g. a table whose only column is an identity key.
            actions.AddComponentParameter(125, nameof(MudButton.Disabled), _generating || !HasActiveGenerators);
            actions.AddComponentParameter(126, nameof(MudButton.OnClick),
                EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAsync));
            actions.AddAttribute(127, nameof(MudButton.ChildContent), (RenderFragment)(button =>
            {
                // While generating, a small indeterminate spinner is placed before the button
                // label.
                if (_generating)
                {
                    button.OpenComponent<MudProgressCircular>(128);
                    button.AddComponentParameter(129, nameof(MudProgressCircular.Size), Size.Small);
                    button.AddComponentParameter(130, nameof(MudProgressCircular.Indeterminate), true);
                    button.AddComponentParameter(131, nameof(MudProgressCircular.Class), "mr-2");
                    button.CloseComponent();
                }
                button.AddMarkupContent(132, "Generate");
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once when the component is first initialized, so the bindings and suggested generators
    /// are set up only once per dialog instance.
    /// </summary>
    protected override void OnInitialized()
    {
        _model.TableName = TableName;
        _model.Schema = Schema;
        _model.Database = Database;

        foreach (var column in Columns)
        {
            // Each binding gets its own DataGeneratorOptions, so option edits in one row never
            // affect another; the identity flag goes to SuggestGenerator with the name and type.
            var binding = new ColumnGeneratorBinding
            {
                Column = column,
                Generator = DataGenerators.SuggestGenerator(column.Name, column.DataType, column.IsIdentity),
                Options = new DataGeneratorOptions()
            };
            _model.ColumnGenerators.Add(binding);
        }
    }

    /// <summary>
    /// True when at least one column would be filled by a generator; identity columns and null
    /// generators do not count.
    /// </summary>
    private bool HasActiveGenerators => _model.ColumnGenerators.Any(cg => cg.Generator != null && !cg.Column.IsIdentity);

    /// <summary>
    /// Filters the full generator registry by SupportsType and returns a new list on each call.
    /// </summary>
    private IReadOnlyList<IDataGenerator> GetCompatibleGenerators(string dataType)
    {
        return DataGenerators.All.Where(g => g.SupportsType(dataType)).ToList();
    }

    /// <summary>
    /// Flags are reset and a render is forced before the first await, so the progress bar appears
    /// and both buttons are disabled while the service works.
    /// </summary>
    private async Task GenerateAsync()
    {
        _generating = true;
        _error = null;
        _success = false;
        _progress = 0;
        StateHasChanged();

        try
        {
            // Each report stores the count and asks for a re-render through InvokeAsync, so the
            // update runs on the component's dispatcher whichever thread reports it.
            var progress = new Progress<int>(count =>
            {
                _progress = count;
                InvokeAsync(StateHasChanged);
            });

            // Database is passed both inside the model and as its own argument.
            // CancellationToken.None means a started run cannot be stopped from this dialog.
            await _service.GenerateAsync(
                _model,
                Provider,
                ConnectionString,
                Database,
                progress,
                CancellationToken.None);

            // Reached only if the awaited call completes without throwing, so _success and _error
            // are never both set after a run.
            _success = true;
        }
        catch (Exception ex)
        {
            // Any exception type is caught and turned into the error alert instead of propagating
            // to the caller.
            _error = ex.Message;
        }
        finally
        {
            // Runs on success and failure alike, so the buttons are re-enabled and the progress
            // block is hidden after every run.
            _generating = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Closes with an Ok result whose data is _success, so the caller can tell whether rows were
    /// generated before the dialog was closed; it is true only if the last run succeeded.
    /// </summary>
    private void Cancel()
    {
        MudDialog?.Close(DialogResult.Ok(_success));
    }

    /// <summary>
    /// Returns a fragment chosen by the generator's runtime type; generator types not matched below
    /// render nothing. Sequence numbers restart at 0 because the fragment is its own render tree.
    /// </summary>
    private RenderFragment RenderGeneratorOptions(ColumnGeneratorBinding binding)
    {
        return builder =>
        {
            switch (binding.Generator)
            {
                // Auto-increment offers one nullable Start value, written directly into the
                // binding's options.
                case AutoIncrementGenerator:
                    builder.OpenComponent<MudNumericField<int?>>(0);
                    builder.AddAttribute(1, nameof(MudNumericField<int?>.Value), binding.Options.StartValue);
                    builder.AddAttribute(2, nameof(MudNumericField<int?>.ValueChanged),
                        EventCallback.Factory.Create<int?>(this, v => binding.Options.StartValue = v));
                    builder.AddAttribute(3, nameof(MudNumericField<int?>.Label), "Start");
                    builder.AddAttribute(4, nameof(MudNumericField<int?>.Variant), Variant.Outlined);
                    builder.AddAttribute(5, nameof(MudNumericField<int?>.Margin), Margin.Dense);
                    builder.AddAttribute(6, "Style", "max-width: 100px;");
                    builder.CloseComponent();
                    break;

                // Random integers get Min and Max fields side by side; each is nullable and
                // updated independently of the other.
                case RandomIntGenerator:
                    builder.OpenComponent<MudStack>(0);
                    builder.AddAttribute(1, nameof(MudStack.Row), true);
                    builder.AddAttribute(2, nameof(MudStack.Spacing), 1);
                    builder.AddAttribute(3, nameof(MudStack.ChildContent), (RenderFragment)(inner =>
                    {
                        inner.OpenComponent<MudNumericField<int?>>(0);
                        inner.AddAttribute(1, nameof(MudNumericField<int?>.Value), binding.Options.MinValue);
                        inner.AddAttribute(2, nameof(MudNumericField<int?>.ValueChanged),
                            EventCallback.Factory.Create<int?>(this, v => binding.Options.MinValue = v));
                        inner.AddAttribute(3, nameof(MudNumericField<int?>.Label), "Min");
                        inner.AddAttribute(4, nameof(MudNumericField<int?>.Variant), Variant.Outlined);
                        inner.AddAttribute(5, nameof(MudNumericField<int?>.Margin), Margin.Dense);
                        inner.AddAttribute(6, "Style", "max-width: 80px;");
                        inner.CloseComponent();

                        inner.OpenComponent<MudNumericField<int?>>(7);
                        inner.AddAttribute(8, nameof(MudNumericField<int?>.Value), binding.Options.MaxValue);
                        inner.AddAttribute(9, nameof(MudNumericField<int?>.ValueChanged),
                            EventCallback.Factory.Create<int?>(this, v => binding.Options.MaxValue = v));
                        inner.AddAttribute(10, nameof(MudNumericField<int?>.Label), "Max");
                        inner.AddAttribute(11, nameof(MudNumericField<int?>.Variant), Variant.Outlined);
                        inner.AddAttribute(12, nameof(MudNumericField<int?>.Margin), Margin.Dense);
                        inner.AddAttribute(13, "Style", "max-width: 80px;");
                        inner.CloseComponent();
                    }));
                    builder.CloseComponent();
                    break;

                // Date ranges get From and To pickers bound to MinDate and MaxDate; DateChanged
                // delivers a nullable DateTime, so clearing a picker stores null.
                case DateRangeGenerator:
                    builder.OpenComponent<MudStack>(0);
                    builder.AddAttribute(1, nameof(MudStack.Row), true);
                    builder.AddAttribute(2, nameof(MudStack.Spacing), 1);
                    builder.AddAttribute(3, nameof(MudStack.ChildContent), (RenderFragment)(inner =>
                    {
                        inner.OpenComponent<MudDatePicker>(0);
                        inner.AddAttribute(1, nameof(MudDatePicker.Date), binding.Options.MinDate);
                        inner.AddAttribute(2, nameof(MudDatePicker.DateChanged),
                            EventCallback.Factory.Create<DateTime?>(this, v => binding.Options.MinDate = v));
                        inner.AddAttribute(3, nameof(MudDatePicker.Label), "From");
                        inner.AddAttribute(4, nameof(MudDatePicker.Variant), Variant.Outlined);
                        inner.AddAttribute(5, nameof(MudDatePicker.Margin), Margin.Dense);
                        inner.CloseComponent();

                        inner.OpenComponent<MudDatePicker>(6);
                        inner.AddAttribute(7, nameof(MudDatePicker.Date), binding.Options.MaxDate);
                        inner.AddAttribute(8, nameof(MudDatePicker.DateChanged),
                            EventCallback.Factory.Create<DateTime?>(this, v => binding.Options.MaxDate = v));
                        inner.AddAttribute(9, nameof(MudDatePicker.Label), "To");
                        inner.AddAttribute(10, nameof(MudDatePicker.Variant), Variant.Outlined);
                        inner.AddAttribute(11, nameof(MudDatePicker.Margin), Margin.Dense);
                        inner.CloseComponent();
                    }));
                    builder.CloseComponent();
                    break;

                // The list is stored as the raw text typed by the user; this dialog does not split
                // it, and the label tells the user to separate values with commas.
                case CustomListGenerator:
                    builder.OpenComponent<MudTextField<string?>>(0);
                    builder.AddAttribute(1, nameof(MudTextField<string>.Value), binding.Options.CustomValues);
                    builder.AddAttribute(2, nameof(MudTextField<string>.ValueChanged),
                        EventCallback.Factory.Create<string?>(this, v => binding.Options.CustomValues = v));
                    builder.AddAttribute(3, nameof(MudTextField<string>.Label), "Values (comma-separated)");
                    builder.AddAttribute(4, nameof(MudTextField<string>.Variant), Variant.Outlined);
                    builder.AddAttribute(5, nameof(MudTextField<string>.Margin), Margin.Dense);
                    builder.AddAttribute(6, "Style", "min-width: 200px;");
                    builder.CloseComponent();
                    break;
            }
        };
    }
}
