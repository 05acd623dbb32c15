/*
 * Shows a summary panel for one query, with its render tree built by hand from MudBlazor
 * components. BuildRenderTree wraps everything in a flat paper and a stack, then picks one of
 * three states: a metrics summary when the query has a result, a spinner with a timer while it
 * runs, or a placeholder message otherwise. RenderResult and RenderExecuting write into the
 * stack's child-content builder that BuildRenderTree passes them. Sequence numbers are fixed
 * literals, each used once in the file, so the helpers and the inline branch never share a number.
 */
using Garvazo.Components.Querying;
using Garvazo.Components.Shared;
using BlazorMonaco;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Linq.Expressions;

namespace Garvazo.Components.RequestContextPanel;

public class QueryInfoPanel : ComponentBase
{
    /// <summary>
    /// May be null, and BuildRenderTree then shows the placeholder; the helpers dereference Query
    /// without checks because they are reached only after a null-conditional test has passed.
    /// </summary>
    [Parameter]
    public QueryModel Query
    {
        get; set;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Blazor matches frames between renders by these sequence numbers, so each call site keeps
        // the same constant on every render rather than using a counter.
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4");
        builder.AddComponentParameter(2, "Elevation", 0);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(4);
            paper.AddComponentParameter(5, "Class", "mr-4");
            paper.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                // Result is tested before IsExecuting, so a query that has a Result while
                // IsExecuting is still true shows its metrics, not the spinner.
                if (Query?.Result != null)
                {
                    RenderResult(content);
                }
                else if (Query?.IsExecuting ?? false)
                {
                    RenderExecuting(content);
                }
                else
                {
                    // The placeholder uses numbers 70 to 76, which follow the 7 to 69 range used
                    // by the two helpers and so cannot collide with them.
                    content.OpenComponent<MudStack>(70);
                    content.AddComponentParameter(71, "AlignItems", AlignItems.Center);
                    content.AddComponentParameter(72, "Justify", Justify.Center);
                    content.AddAttribute(73, "ChildContent", (RenderFragment)(empty =>
                    {
                        empty.OpenComponent<MudText>(74);
                        empty.AddAttribute(75, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(76, "No query results available");
                        }));
                        empty.CloseComponent();
                    }));
                    content.CloseComponent();
                }
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderResult(RenderTreeBuilder content)
    {
        content.OpenComponent<KeyValueListItem>(7);
        content.AddComponentParameter(8, "Key", "Executed At");
        // Converted to local time and formatted with "g", the current culture's short date and
        // short time pattern.
        content.AddComponentParameter(9, "Value", Query.Result.ExecutedAt.ToLocalTime().ToString("g"));
        content.CloseComponent();

        // N0 rounds to whole milliseconds with group separators: 1234.6 ms becomes "1,235" under
        // an en-US culture, shown as "1,235 ms". A null duration yields "0 ms".
        var durationMs = Query.ExecutionDuration?.TotalMilliseconds.ToString("N0") ?? "0";
        content.OpenComponent<KeyValueListItem>(10);
        content.AddComponentParameter(11, "Key", "Duration");
        content.AddComponentParameter(12, "Value", durationMs + " ms");
        content.CloseComponent();

        content.OpenComponent<KeyValueListItem>(13);
        content.AddComponentParameter(14, "Key", "Rows");
        content.AddComponentParameter(15, "Value", Query.Result.RowCount.ToString());
        content.CloseComponent();

        content.OpenComponent<KeyValueListItem>(16);
        content.AddComponentParameter(17, "Key", "Columns");
        content.AddComponentParameter(18, "Value", Query.Result.Columns.Count.ToString());
        content.CloseComponent();

        // Only a null name hides this row; an empty string still renders a row with a blank value.
        if (Query.DatabaseName != null)
        {
            content.OpenComponent<KeyValueListItem>(19);
            content.AddComponentParameter(20, "Key", "Database");
            content.AddComponentParameter(21, "Value", Query.DatabaseName);
            content.CloseComponent();
        }

        // Transaction is a nullable value type, and its three rows are grouped in their own stack
        // only when it has a value.
        if (Query.Transaction.HasValue)
        {
            content.OpenComponent<MudStack>(22);
            content.AddAttribute(23, "ChildContent", (RenderFragment)(transaction =>
            {
                transaction.OpenComponent<KeyValueListItem>(24);
                transaction.AddComponentParameter(25, "Key", "Transaction ID");
                transaction.AddComponentParameter(26, "Value", Query.Transaction.Value.Id);
                transaction.CloseComponent();
                // Plain whitespace markup between the rows; it carries its own sequence number
                // like any other frame.
                transaction.AddMarkupContent(27, "\r\n                    ");
                transaction.OpenComponent<KeyValueListItem>(28);
                transaction.AddComponentParameter(29, "Key", "Transaction Status");
                transaction.AddComponentParameter(30, "Value", Query.Transaction.Value.Status.ToString());
                transaction.CloseComponent();
                transaction.AddMarkupContent(31, "\r\n                    ");
                transaction.OpenComponent<KeyValueListItem>(32);
                transaction.AddComponentParameter(33, "Key", "Transaction Start");
                // Formatted like Executed At above, so both timestamps read the same way.
                transaction.AddComponentParameter(34, "Value", Query.Transaction.Value.StartTime.ToLocalTime().ToString("g"));
                transaction.CloseComponent();
            }));
            content.CloseComponent();
        }

        // The outer test skips an empty stack; the inner tests then add a chip for each plan that
        // exists, so one chip, two chips or none can appear.
        if (Query.EstimatedPlan != null || Query.ActualPlan != null)
        {
            content.OpenComponent<MudStack>(35);
            content.AddAttribute(36, "ChildContent", (RenderFragment)(plans =>
            {
                if (Query.EstimatedPlan != null)
                {
                    plans.OpenComponent<MudChip<string>>(37);
                    plans.AddComponentParameter(38, "Color", Color.Info);
                    plans.AddComponentParameter(39, "Size", Size.Small);
                    plans.AddAttribute(40, "ChildContent", (RenderFragment)(chip =>
                    {
                        chip.AddContent(41, "Estimated Plan Available");
                    }));
                    plans.CloseComponent();
                }

                if (Query.ActualPlan != null)
                {
                    plans.OpenComponent<MudChip<string>>(42);
                    plans.AddComponentParameter(43, "Color", Color.Success);
                    plans.AddComponentParameter(44, "Size", Size.Small);
                    plans.AddAttribute(45, "ChildContent", (RenderFragment)(chip =>
                    {
                        chip.AddContent(46, "Actual Plan Available");
                    }));
                    plans.CloseComponent();
                }
            }));
            content.CloseComponent();
        }

        // The error alert appears alongside the metrics above rather than replacing them, and is
        // skipped for both null and empty messages.
        if (!string.IsNullOrEmpty(Query.Result.Error))
        {
            content.OpenComponent<MudItem>(47);
            // xs 12 makes the item span the full width of a twelve-column grid.
            content.AddComponentParameter(48, "xs", 12);
            content.AddAttribute(49, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudAlert>(50);
                item.AddComponentParameter(51, "Severity", Severity.Error);
                item.AddComponentParameter(52, "Class", "mt-2");
                item.AddAttribute(53, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(54, Query.Result.Error);
                }));
                item.CloseComponent();
            }));
            content.CloseComponent();
        }
    }

    /// <summary>
    /// Runs only when Query has no Result and IsExecuting is true; the progress circle is
    /// indeterminate because no completion fraction is known.
    /// </summary>
    private void RenderExecuting(RenderTreeBuilder content)
    {
        content.OpenComponent<MudStack>(55);
        content.AddComponentParameter(56, "AlignItems", AlignItems.Center);
        content.AddComponentParameter(57, "Justify", Justify.Center);
        content.AddAttribute(58, "ChildContent", (RenderFragment)(executing =>
        {
            executing.OpenComponent<MudProgressCircular>(59);
            executing.AddComponentParameter(60, "Color", Color.Primary);
            executing.AddComponentParameter(61, "Indeterminate", true);
            executing.CloseComponent();
            executing.AddMarkupContent(62, "\r\n                ");
            executing.OpenComponent<MudText>(63);
            executing.AddAttribute(64, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(65, "Executing Query...");
            }));
            executing.CloseComponent();
            executing.AddMarkupContent(66, "\r\n                ");
            // QueryTimer gets the query's start and end times exactly as they are stored on Query,
            // with no conversion here.
            executing.OpenComponent<QueryTimer>(67);
            executing.AddComponentParameter(68, "StartTime", Query.ExecutionStartTime);
            executing.AddComponentParameter(69, "EndTime", Query.ExecutionEndTime);
            executing.CloseComponent();
        }));
        content.CloseComponent();
    }
}
