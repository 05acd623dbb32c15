/*
 * Shows how long a query has run: a live elapsed time while only StartTime is set, refreshed every
 * 100 ms by a background timer, and a fixed "Completed in" duration once EndTime is set. The timer
 * is created and disposed in OnParametersSet, and disposed again with the component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Querying;

public class QueryTimer : ComponentBase, IDisposable
{
    [Parameter] 
    public DateTimeOffset? StartTime { get; set; }

    [Parameter] 
    public DateTimeOffset? EndTime { get; set; }

    [Parameter] 
    public Typo Typo { get; set; } = Typo.body1;
    
    private System.Threading.Timer? _timer;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo);
        builder.AddComponentParameter(2, "Class", "mud-text-secondary");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            if (EndTime.HasValue)
            {
                content.OpenElement(4, "span");
                content.AddContent(5, "Completed in ");
                content.AddContent(6, FormatDuration(EndTime.Value - StartTime!.Value));
                content.CloseElement();
            }
            else if (StartTime.HasValue)
            {
                content.OpenElement(7, "span");
                // Elapsed time is measured against the current clock at each render, so it
                // advances only when the component re-renders, which the timer forces every 100
                // ms.
                content.AddContent(8, FormatDuration(DateTimeOffset.Now - StartTime.Value));
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Only start timer if query hasn't completed
        if (_timer == null && StartTime.HasValue && !EndTime.HasValue)
        {
            // Started on the first parameter set that carries a StartTime without an EndTime, and
            // stopped once EndTime arrives.
            _timer = new System.Threading.Timer(_ =>
            {
                // Timer callbacks run on thread-pool threads, outside the renderer's context, so
                // StateHasChanged is routed through InvokeAsync.
                InvokeAsync(StateHasChanged);
            }, null, 0, 100);
        }
        else if (EndTime.HasValue)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// Picks the largest unit that reaches 1 and shows it with one decimal, e.g. 90 s gives "1.5m"
    /// and 5400 s gives "1.5h"; below one second it shows whole milliseconds, e.g. 0.25 s gives
    /// "250ms".
    /// </summary>
    private string FormatDuration(TimeSpan duration)
    {
        if (duration.TotalHours >= 1)
            return $"{duration.TotalHours:F1}h";
        
        if (duration.TotalMinutes >= 1)
            return $"{duration.TotalMinutes:F1}m";
        
        if (duration.TotalSeconds >= 1)
            return $"{duration.TotalSeconds:F1}s";
        
        return $"{duration.TotalMilliseconds:F0}ms";
    }

    /// <summary>
    /// Stops the refresh timer if the component is removed before EndTime arrives.
    /// </summary>
    public void Dispose()
    {
        _timer?.Dispose();
    }
}
