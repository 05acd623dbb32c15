/*
 * Renders a JSON object as a tree of JsonTreeViewItem rows. BuildRenderTree walks the members of
 * Node and gives each scalar a value text and an icon based on its kind and content. Nested
 * objects and array elements are handed to a child JsonTreeViewNode inside an item's ChildContent,
 * and Sorted is passed down so every level orders its keys the same way. Nothing is kept between
 * renders, so the whole tree is rebuilt from Node each time the component renders.
 */
namespace Garvazo.Components.Shared.JsonTreeView;

using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvazo.Components.Theme;

public class JsonTreeViewNode : ComponentBase
{
    /// <summary>
    /// The JSON to display. Only a JsonObject produces output; any other node kind leaves the
    /// component empty.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public required JsonNode Node { get; set; }
    
    /// <summary>
    /// When true, members are ordered by key using the default string comparer, which is
    /// culture-sensitive. When false, no reordering is applied.
    /// </summary>
    [Parameter]
    public bool Sorted { get; set; }

    /// <summary>
    /// Every Open/Add call uses a fixed literal sequence number that is unique to its call site, as
    /// Blazor's diffing requires. New branches need new constants rather than computed or reused
    /// ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Node is JsonObject)
        {
            // Both branches copy the members into a Dictionary keyed by name before looping.
            // JsonObject keys are already unique, so ToDictionary meets no duplicate key.
            foreach (var child in Sorted ? Node.AsObject().OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value) : Node.AsObject().ToDictionary(x => x.Key, x => x.Value))
            {
                if (child.Value is JsonValue)
                {
                    // The kind comes from the value read as a JsonElement. Any kind not listed
                    // here renders no row, and the continue after the switch skips the array,
                    // object and null checks.
                    switch (child.Value.AsValue().GetValue<JsonElement>().ValueKind)
                    {
                        case JsonValueKind.String:
                            var strVal = child.Value.AsValue().GetValue<string>();
                            // A string whose text is literally "null" is shown as null with a
                            // slash icon. This keeps it apart from a real JSON null, which is
                            // handled at the end of the loop with a different icon.
                            if (strVal == "null")
                            {
                                builder.OpenComponent<JsonTreeViewItem>(0);
                                builder.AddComponentParameter(1, "Key", child.Key);
                                builder.AddComponentParameter(2, "Value", "null");
                                builder.AddComponentParameter(3, "Icon", GarvazoIcons.Round("slash"));
                                builder.CloseComponent();
                            }
                            else if (DateTime.TryParse(strVal, out var dateVal))
                            {
                                // The check order matters: "null" text first, then date, then
                                // Guid, then plain text. A date string is parsed under the current
                                // culture and reprinted with DateTime.ToString, so the displayed
                                // text can differ from the source text.
                                builder.OpenComponent<JsonTreeViewItem>(4);
                                builder.AddComponentParameter(5, "Key", child.Key);
                                builder.AddComponentParameter(6, "Value", dateVal.ToString());
                                builder.AddComponentParameter(7, "Icon", GarvazoIcons.Round("calendar_today"));
                                builder.CloseComponent();
                            }
                            else if (Guid.TryParse(strVal, out _))
                            {
                                // A string that parses as a Guid keeps its original text and only
                                // gets the key icon.
                                builder.OpenComponent<JsonTreeViewItem>(8);
                                builder.AddComponentParameter(9, "Key", child.Key);
                                builder.AddComponentParameter(10, "Value", strVal);
                                builder.AddComponentParameter(11, "Icon", GarvazoIcons.Key);
                                builder.CloseComponent();
                            }
                            else
                            {
                                // Any string that none of the checks above accept is shown as-is
                                // with the text icon.
                                builder.OpenComponent<JsonTreeViewItem>(12);
                                builder.AddComponentParameter(13, "Key", child.Key);
                                builder.AddComponentParameter(14, "Value", strVal);
                                builder.AddComponentParameter(15, "Icon", GarvazoIcons.Round("text_fields"));
                                builder.CloseComponent();
                            }

                            break;
                        case JsonValueKind.Number:
                            // Numbers are tried as long, then double, then decimal, and the first
                            // that fits wins. For example, 3 shows as a long, and 2.5 fails long
                            // and is shown through double. A number none of them accepts produces
                            // no row.
                            if (child.Value.AsValue().TryGetValue<long>(out var longVal))
                            {
                                builder.OpenComponent<JsonTreeViewItem>(16);
                                builder.AddComponentParameter(17, "Key", child.Key);
                                builder.AddComponentParameter(18, "Value", longVal.ToString());
                                builder.AddComponentParameter(19, "Icon", GarvazoIcons.Round("numbers"));
                                builder.CloseComponent();
                            }
                            else if (child.Value.AsValue().TryGetValue<double>(out var doubleVal))
                            {
                                builder.OpenComponent<JsonTreeViewItem>(20);
                                builder.AddComponentParameter(21, "Key", child.Key);
                                builder.AddComponentParameter(22, "Value", doubleVal.ToString());
                                builder.AddComponentParameter(23, "Icon", GarvazoIcons.Round("numbers"));
                                builder.CloseComponent();
                            }
                            else if (child.Value.AsValue().TryGetValue<decimal>(out var decimalVal))
                            {
                                builder.OpenComponent<JsonTreeViewItem>(24);
                                builder.AddComponentParameter(25, "Key", child.Key);
                                builder.AddComponentParameter(26, "Value", decimalVal.ToString());
                                builder.AddComponentParameter(27, "Icon", GarvazoIcons.Round("numbers"));
                                builder.CloseComponent();
                            }

                            break;
                        // True and false need separate cases because JsonValueKind has no single
                        // boolean kind.
                        case JsonValueKind.True:
                            builder.OpenComponent<JsonTreeViewItem>(28);
                            builder.AddComponentParameter(29, "Key", child.Key);
                            builder.AddComponentParameter(30, "Value", "true");
                            builder.AddComponentParameter(31, "Icon", GarvazoIcons.Success);
                            builder.CloseComponent();
                            break;
                        case JsonValueKind.False:
                            builder.OpenComponent<JsonTreeViewItem>(32);
                            builder.AddComponentParameter(33, "Key", child.Key);
                            builder.AddComponentParameter(34, "Value", "false");
                            builder.AddComponentParameter(35, "Icon", GarvazoIcons.Close);
                            builder.CloseComponent();
                            break;
                        // This case covers a null kind reported by the JsonElement; JSON null
                        // members that reach the child.Value == null check below are handled there instead.
                        case JsonValueKind.Null:
                            builder.OpenComponent<JsonTreeViewItem>(36);
                            builder.AddComponentParameter(37, "Key", child.Key);
                            builder.AddComponentParameter(38, "Value", "null");
                            builder.AddComponentParameter(39, "Icon", GarvazoIcons.Round("pen_size_1"));
                            builder.CloseComponent();
                            break;
                    }

                    continue;
                }

                if (child.Value is JsonArray)
                {
                    // Each array element gets its own item rather than one item holding all
                    // elements. An array of three values yields three rows, each keyed by the
                    // property name, labelled "Array 3", and expanding to a single element. An
                    // empty array yields no row at all.
                    var count = 0;
                    foreach (var element in child.Value.AsArray())
                    {
                        count++;
                        // count is incremented before the copy, so the first element gets index 1
                        // and is shown as key "0" through index - 1. The lambda captures this
                        // per-iteration copy, so each fragment keeps its own position rather than
                        // the final count.
                        var index = count;

                        builder.OpenComponent<JsonTreeViewItem>(40);
                        builder.AddComponentParameter(41, "Nested", true);
                        // GetPropertyName returns the name under which the array sits in its
                        // parent, which here is the same as child.Key.
                        builder.AddComponentParameter(42, "Key", child.Value.GetPropertyName());
                        builder.AddComponentParameter(43, "Value", $"Array {child.Value.AsArray().Count}");
                        builder.AddComponentParameter(44, "Icon", GarvazoIcons.Round("stacks"));
                        builder.AddAttribute(45, "ChildContent", (RenderFragment)(nested =>
                        {
                            if (element is JsonValue)
                            {
                                // Inside an array, only string values render a row. Numbers,
                                // booleans and other scalars leave the expanded item empty.
                                if (element.AsValue().GetValue<JsonElement>().ValueKind == JsonValueKind.String)
                                {
                                    var strVal = element.AsValue().GetValue<string>();
                                    nested.OpenComponent<JsonTreeViewItem>(46);
                                    nested.AddComponentParameter(47, "Key", $"{index - 1}");
                                    nested.AddComponentParameter(48, "Value", strVal);
                                    nested.AddComponentParameter(49, "Icon", GarvazoIcons.Round("line_start"));
                                    nested.CloseComponent();
                                }
                            }
                            else
                            {
                                // Non-value elements go to a nested JsonTreeViewNode. Because of
                                // the JsonObject check at the top of BuildRenderTree, that node
                                // shows members only when the element is an object.
                                nested.OpenComponent<JsonTreeViewNode>(50);
                                nested.AddComponentParameter(51, "Node", element);
                                nested.AddComponentParameter(52, "Sorted", Sorted);
                                nested.CloseComponent();
                            }
                        }));
                        builder.CloseComponent();
                    }

                    continue;
                }

                if (child.Value is JsonObject)
                {
                    var nestedObject = child.Value.AsObject();
                    // An object with no members gets a plain row labelled "Object Empty" instead
                    // of a nested item with nothing inside it.
                    if (!nestedObject.Any())
                    {
                        builder.OpenComponent<JsonTreeViewItem>(53);
                        builder.AddComponentParameter(54, "Key", child.Key);
                        builder.AddComponentParameter(55, "Value", "Object Empty");
                        builder.AddComponentParameter(56, "Icon", GarvazoIcons.PrettyJson);
                        builder.CloseComponent();
                        continue;
                    }
                    else
                    {
                        // Nested is passed as true only where ChildContent is supplied, here and
                        // for arrays. The label shows the member count, e.g. "Object 4" for four
                        // members.
                        builder.OpenComponent<JsonTreeViewItem>(57);
                        builder.AddComponentParameter(58, "Nested", true);
                        builder.AddComponentParameter(59, "Key", child.Key);
                        builder.AddComponentParameter(60, "Value", $"Object {nestedObject.Count}");
                        builder.AddComponentParameter(61, "Icon", GarvazoIcons.PrettyJson);
                        // The fragment runs after the loop has finished, but it still targets the
                        // right member. This works because C# gives each foreach iteration its own
                        // child variable. Each nesting depth adds one more recursive
                        // JsonTreeViewNode.
                        builder.AddAttribute(62, "ChildContent", (RenderFragment)(nested =>
                        {
                            nested.OpenComponent<JsonTreeViewNode>(63);
                            nested.AddComponentParameter(64, "Node", child.Value);
                            nested.AddComponentParameter(65, "Sorted", Sorted);
                            nested.CloseComponent();
                        }));
                        builder.CloseComponent();

                        continue;
                    }
                }

                // This check is reached only when the member is not a value, array or object. A
                // JSON null member is stored as a null node, which none of the type tests above
                // match, so it lands here and is shown with the same icon as the Null case in the
                // switch.
                if (child.Value == null)
                {
                    builder.OpenComponent<JsonTreeViewItem>(66);
                    builder.AddComponentParameter(67, "Key", child.Key);
                    builder.AddComponentParameter(68, "Value", "null");
                    builder.AddComponentParameter(69, "Icon", GarvazoIcons.Round("pen_size_1"));
                    builder.CloseComponent();
                }
            }
            
        }
    }
}
