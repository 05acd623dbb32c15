using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Garvazo.Components.AppContextPanel;

/// <summary>
/// Names the program and its version.
/// </summary>
public class AboutGarvazo : ComponentBase
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    private static readonly string Version =
        typeof(AboutGarvazo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
        ?? "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddComponentParameter(3, "Typo", Typo.h5);
            content.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, "Garvazo")));
            content.CloseComponent();
            content.OpenComponent<MudText>(6);
            content.AddComponentParameter(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, "A SQL client for PostgreSQL and SQLite.")));
            content.CloseComponent();
            content.OpenComponent<MudText>(9);
            content.AddComponentParameter(10, "Typo", Typo.caption);
            content.AddComponentParameter(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, $"Version {Version}")));
            content.CloseComponent();
        }));
        builder.AddComponentParameter(13, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(14);
            actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddComponentParameter(16, "ChildContent", (RenderFragment)(button => button.AddContent(17, "Close")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
