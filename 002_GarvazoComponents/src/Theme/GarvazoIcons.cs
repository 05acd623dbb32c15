using System.Reflection;
using MudBlazor;

namespace Garvazo.Components.Theme;

/// <summary>
/// The icons Garvazo uses, as SVG strings.
/// </summary>
public static class GarvazoIcons
{
    public static string Accept = Icons.Material.Rounded.Check;
    public static string Add = Icons.Material.Rounded.Add;
    public static string Back = Icons.Material.Rounded.ArrowBack;
    public static string ClearAll = Icons.Material.Rounded.ClearAll;
    public static string Close = Icons.Material.Rounded.Close;
    public static string CollapseLeft = Icons.Material.Rounded.KeyboardDoubleArrowLeft;
    public static string Column = Icons.Material.Rounded.ViewColumn;
    public static string Connection = Icons.Material.Rounded.Storage;
    public static string Copy = Icons.Material.Rounded.ContentCopy;
    public static string Csv = Icons.Material.Rounded.Description;
    public static string DarkMode = Icons.Material.Rounded.DarkMode;
    public static string Delete = Icons.Material.Rounded.Delete;
    public static string Edit = Icons.Material.Rounded.Edit;
    public static string ExpandContent = Icons.Material.Rounded.OpenInFull;
    public static string ExpandRight = Icons.Material.Rounded.KeyboardDoubleArrowRight;
    public static string Filter = Icons.Material.Rounded.FilterList;
    public static string Function = Icons.Material.Rounded.Functions;
    public static string History = Icons.Material.Rounded.History;
    public static string Index = Icons.Material.Rounded.FormatListNumbered;
    public static string Info = Icons.Material.Rounded.Info;
    public static string Json = Icons.Material.Rounded.DataObject;
    public static string Key = Icons.Material.Rounded.Key;
    public static string LightMode = Icons.Material.Rounded.LightMode;
    public static string OpenFile = Icons.Material.Rounded.FileOpen;
    public static string PrettyJson = Icons.Material.Rounded.AccountTree;
    public static string Query = Icons.Material.Rounded.Code;
    public static string RawJson = Icons.Material.Rounded.Notes;
    public static string Refresh = Icons.Material.Rounded.Refresh;
    public static string Run = Icons.Material.Rounded.PlayArrow;
    public static string Sample = Icons.Material.Rounded.Dataset;
    public static string Search = Icons.Material.Rounded.Search;
    public static string Settings = Icons.Material.Rounded.Settings;
    public static string Spreadsheet = Icons.Material.Rounded.TableChart;
    public static string Stop = Icons.Material.Rounded.Stop;
    public static string Success = Icons.Material.Rounded.CheckCircle;
    public static string Table = Icons.Material.Rounded.TableRows;
    public static string Transaction = Icons.Material.Rounded.SwapHoriz;
    public static string TreeJson = Icons.Material.Rounded.AccountTree;

    /// <summary>
    /// Returns the rounded Material icon with the given snake_case name, such as "calendar_today",
    /// or a plain dot when there is none of that name.
    /// </summary>
    public static string Round(string name)
    {
        var property = string.Concat(name.Split('_').Select(part => char.ToUpperInvariant(part[0]) + part[1..]));
        return typeof(Icons.Material.Rounded).GetField(property, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string
            ?? typeof(Icons.Material.Rounded).GetProperty(property, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string
            ?? Icons.Material.Rounded.Circle;
    }
}
