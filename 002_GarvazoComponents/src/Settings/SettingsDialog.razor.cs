using Garvazo.Components.Settings.Domains;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mythetech.Framework.Infrastructure.Settings;
using MudBlazor;

namespace Garvazo.Components.Settings;

/// <summary>
/// Edits the user's settings; each change is saved at once and announced through SettingsState.
/// </summary>
public class SettingsDialog : ComponentBase
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private ISettingsProvider SettingsProvider { get; set; } = null!;
    [Inject] private BrowserSettings BrowserSettings { get; set; } = null!;
    [Inject] private SettingsState SettingsState { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddComponentParameter(3, "Typo", Typo.subtitle2);
            content.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, "Schema Browser")));
            content.CloseComponent();
            content.OpenComponent<MudSwitch<bool>>(6);
            content.AddComponentParameter(7, "Label", "Show System Tables");
            content.AddComponentParameter(8, "Color", Color.Primary);
            content.AddComponentParameter(9, "Value", BrowserSettings.ShowSystemTables);
            content.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<bool>(this, SetShowSystemTables));
            content.CloseComponent();
        }));
        builder.AddComponentParameter(11, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(12);
            actions.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddComponentParameter(14, "ChildContent", (RenderFragment)(button => button.AddContent(15, "Close")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task SetShowSystemTables(bool value)
    {
        BrowserSettings.ShowSystemTables = value;
        await SettingsProvider.SaveSettingsAsync(BrowserSettings);
        SettingsState.NotifySettingsChanged();
    }
}
