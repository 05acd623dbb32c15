using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Garvazo.Components.Theme;

namespace Garvazo.Components.Shared;

/// <summary>
/// Shows a value as text next to an icon button; clicking the button swaps both for a text field
/// with Cancel and Save buttons, and leaving edit mode swaps them back.
/// </summary>
public class InputButton : MudComponentBase
{
    [Parameter]
    public string Value { get; set; } = "";

    /// <summary>
    /// Working copy edited while the field is open; Value stays the last value from the parent, so
    /// Save and Cancel can compare against it or fall back to it.
    /// </summary>
    private string _value = "";

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    /// <summary>
    /// The icon SVG path (default: Search icon)
    /// </summary>
    [Parameter]
    public string Icon { get; set; } = Icons.Material.Filled.Search;

    /// <summary>
    /// Tooltip text (default: "Search")
    /// </summary>
    [Parameter]
    public string Tooltip { get; set; } = "Search";

    /// <summary>
    /// Size of the icon button (default: Medium)
    /// </summary>
    [Parameter]
    public Size Size { get; set; } = Size.Medium;

    /// <summary>
    /// Color of the icon button (default: Default)
    /// </summary>
    [Parameter]
    public Color Color { get; set; } = Color.Default;

    /// <summary>
    /// Label for the text field (default: empty/hidden)
    /// </summary>
    [Parameter]
    public string Label { get; set; } = "";

    /// <summary>
    /// Placeholder for the text field
    /// </summary>
    [Parameter]
    public string Placeholder { get; set; } = "";

    /// <summary>
    /// Variant for the text field (default: Text)
    /// </summary>
    [Parameter]
    public Variant Variant { get; set; } = Variant.Text;

    /// <summary>
    /// Margin for the text field (default: Dense)
    /// </summary>
    [Parameter]
    public Margin Margin { get; set; } = Margin.Dense;

    /// <summary>
    /// Icon for the adornment (if using adornment)
    /// </summary>
    [Parameter]
    public string AdornmentIcon { get; set; } = "";

    /// <summary>
    /// Position of the adornment (default: None)
    /// </summary>
    [Parameter]
    public Adornment Adornment { get; set; } = Adornment.None;

    /// <summary>
    /// If true, only shows the button (no text display)
    /// </summary>
    [Parameter]
    public bool IconOnly { get; set; }

    /// <summary>
    /// Typography variant for the value display
    /// </summary>
    [Parameter]
    public Typo ValueTypography { get; set; }

    /// <summary>
    /// If true, the value will be saved when the input loses focus
    /// </summary>
    [Parameter]
    public bool SaveOnBlur { get; set; } = true;

    /// <summary>
    /// Picks which of the two layouts BuildRenderTree emits; every path that leaves edit mode
    /// clears it.
    /// </summary>
    private bool _editing = false;
    private MudTextField<string> _textField = default!;

    /// <summary>
    /// Sequence numbers are fixed per call site and must stay unique and in order, or the diff
    /// between renders matches the wrong frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            if (_editing)
            {
                content.OpenComponent<MudTextField<string>>(4);
                content.AddComponentParameter(5, "Value", _value);
                // With Immediate each keystroke updates the working copy; the parent hears of it
                // only on Save.
                content.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _value = value));
                content.AddComponentParameter(7, "Label", Label);
                content.AddComponentParameter(8, "Placeholder", Placeholder);
                content.AddComponentParameter(9, "Immediate", true);
                content.AddComponentParameter(10, "Variant", Variant);
                content.AddComponentParameter(11, "Margin", Margin);
                content.AddComponentParameter(12, "AdornmentIcon", AdornmentIcon);
                content.AddComponentParameter(13, "Adornment", Adornment);
                content.AddComponentParameter(14, "Typo", ValueTypography);
                // Blur and Enter can both fire for one commit, so Save may run twice; HandleBlur
                // only acts while _editing is still true.
                content.AddComponentParameter(15, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, HandleBlur));
                content.AddComponentParameter(16, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                // Captured so StartEditing can focus the field; it only exists after an edit-mode
                // render.
                content.AddComponentReferenceCapture(17, reference => _textField = (MudTextField<string>)reference);
                content.CloseComponent();

                content.OpenComponent<GarvazoIconButton>(18);
                content.AddComponentParameter(19, "Icon", GarvazoIcons.Close);
                content.AddComponentParameter(20, "Size", Size.Small);
                content.AddComponentParameter(21, "Color", Color.Error);
                content.AddComponentParameter(22, "Tooltip", "Cancel");
                content.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create(this, Cancel));
                content.CloseComponent();

                content.OpenComponent<GarvazoIconButton>(24);
                content.AddComponentParameter(25, "Icon", GarvazoIcons.Accept);
                content.AddComponentParameter(26, "Size", Size.Small);
                content.AddComponentParameter(27, "Color", Color.Success);
                content.AddComponentParameter(28, "Tooltip", "Save");
                content.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create(this, Save));
                content.CloseComponent();
                // Ends the fragment so the display text and edit button are not rendered while
                // editing.
                return;
            }

            if (!IconOnly)
            {
                content.OpenComponent<MudText>(30);
                content.AddComponentParameter(31, "Typo", ValueTypography);
                content.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, _value)));
                content.CloseComponent();
            }

            content.OpenComponent<GarvazoIconButton>(34);
            content.AddComponentParameter(35, "Icon", Icon);
            content.AddComponentParameter(36, "Size", Size);
            content.AddComponentParameter(37, "Color", Color);
            content.AddComponentParameter(38, "Tooltip", Tooltip);
            content.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create(this, StartEditing));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on every parent rerender, including mid-edit, so an outside change to Value replaces
    /// whatever is in the field.
    /// </summary>
    protected override void OnParametersSet()
    {
        _value = Value;
    }

    /// <summary>
    /// Switches to edit mode and focuses the new text field.
    /// </summary>
    private async Task StartEditing()
    {
        _editing = true;
        StateHasChanged();

        // Small delay to ensure the text field is rendered
        await Task.Delay(50);
        // The field reference is assigned only after the render queued by StateHasChanged
        // completes; calling focus before that would hit the default null reference.
        await _textField.FocusAsync();
    }

    /// <summary>
    /// Only Escape and Enter are handled; other keys go to the text field as normal input.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
        {
            await Cancel();
        }
        else if (args.Key == "Enter")
        {
            await Save();
        }
    }

    /// <summary>
    /// SaveOnBlur decides whether leaving the field keeps or discards the text; when not editing, a
    /// late blur is ignored.
    /// </summary>
    private async Task HandleBlur()
    {
        if (_editing)
        {
            if (SaveOnBlur)
            {
                await Save();
            }
            else
            {
                await Cancel();
            }
        }
    }

    /// <summary>
    /// Raises ValueChanged only when the text differs from the parent's Value, so an unchanged
    /// commit sends nothing.
    /// </summary>
    private async Task Save()
    {
        if (_value != Value)
        {
            await ValueChanged.InvokeAsync(_value);
        }
        // Cleared after awaiting the parent so the editor stays open while the parent handles the
        // new value.
        _editing = false;
    }

    /// <summary>
    /// Restores the parent's value and still raises ValueChanged with it.
    /// </summary>
    private async Task Cancel()
    {
        _value = Value;
        _editing = false;
        await ValueChanged.InvokeAsync(_value);
    }
}
