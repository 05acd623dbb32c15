/*
 * Renders an autocomplete search box from a hand-built render tree, sending typed text to the
 * injected search service and running the action of a chosen result. SearchAsync gathers the
 * streamed results into a list for the dropdown. Picking an item or clicking the search icon calls
 * HandleSearch, which runs the result's action and then clears the box through the component
 * reference captured during rendering.
 */
using Garvazo.Components.Shared;
using Garvazo.Components.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Garvazo.Components.Search;

public class SearchBar : ComponentBase
{
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree, so it is null until the first render;
    /// HandleSearch checks it before clearing.
    /// </summary>
    private MudAutocomplete<SearchModel>? _searchAutocomplete;

    [Inject]
    private SearchService SearchService { get; set; } = default!;

    /// <summary>
    /// Value bound to the box; replaced on each selection and passed to HandleSearch when the
    /// search icon is clicked.
    /// </summary>
    private SearchModel _search = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are constants tied to source position so the renderer can match frames
        // between renders; keep them unique and fixed.
        builder.OpenComponent<MudAutocomplete<SearchModel>>(0);
        builder.AddComponentParameter(1, "Placeholder", "Search...");
        builder.AddComponentParameter(2, "SearchFunc",
            new Func<string, CancellationToken, Task<IEnumerable<SearchModel>>>(SearchAsync));
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "ShowProgressIndicator", true);
        builder.AddComponentParameter(6, "Margin", Margin.Dense);
        builder.AddComponentParameter(7, "Clearable", true);
        builder.AddComponentParameter(8, "Class", "rounded-xl search-bar");
        builder.AddComponentParameter(9, "InputClass", "py-1");
        builder.AddComponentParameter(10, "OnAdornmentClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSearch(_search)));
        builder.AddComponentParameter(11, "AdornmentIcon", GarvazoIcons.Search);
        builder.AddComponentParameter(12, "AdornmentColor", Color.Primary);
        builder.AddComponentParameter(13, "Value", _search);
        // A pick, by click or by Enter, runs the result's action and clears the box.
        builder.AddComponentParameter(14, "ValueChanged",
            EventCallback.Factory.Create<SearchModel>(this, value => HandleSearch(_search = value)));
        // Each suggestion shows a small icon whose tooltip falls back to the result kind when
        // there is no description, followed by the item written as text content.
        builder.AddAttribute(15, "ItemTemplate", (RenderFragment<SearchModel>)(item => itemBuilder =>
        {
            itemBuilder.OpenComponent<MudStack>(16);
            itemBuilder.AddComponentParameter(17, "Class", "pa-1");
            itemBuilder.AddComponentParameter(18, "Row", true);
            itemBuilder.AddComponentParameter(19, "AlignItems", AlignItems.Center);
            itemBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<TooltipIcon>(22);
                contentBuilder.AddComponentParameter(23, "Size", Size.Small);
                contentBuilder.AddComponentParameter(24, "Text", item.Description ?? item.Kind.ToString());
                contentBuilder.AddComponentParameter(25, "Icon", item.Icon);
                contentBuilder.CloseComponent();

                contentBuilder.OpenComponent<MudText>(27);
                contentBuilder.AddAttribute(28, "ChildContent",
                    (RenderFragment)(textBuilder => textBuilder.AddContent(29, item)));
                contentBuilder.CloseComponent();
            }));
            itemBuilder.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(30,
            component => _searchAutocomplete = (MudAutocomplete<SearchModel>)component);
        builder.CloseComponent();
    }

    private async Task<IEnumerable<SearchModel>> SearchAsync(string value, CancellationToken token)
    {
        // Blank input returns no suggestions without calling the service.
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<SearchModel>();
        }

        var results = new List<SearchModel>();

        // All results are buffered before returning, so the dropdown fills only once the stream
        // ends; the token is handed on to the service.
        await foreach (var result in SearchService.SearchAsync(value, token))
        {
            results.Add(result);
        }

        return results;
    }

    private async Task HandleSearch(SearchModel? result)
    {
        if (result?.SearchAction != null)
        {
            await result.SearchAction.Invoke();
        }

        if (_searchAutocomplete is not null)
        {
            await _searchAutocomplete.ClearAsync();
        }
    }
}
