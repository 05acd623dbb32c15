/*
 * Groups global search hits by kind into four lists, each empty rather than null by default.
 */
namespace Garvazo.Desktop.Models;

public class GlobalSearchResponse
{
    public List<SearchItem> Users { get; set; } = new();
    public List<SearchItem> Channels { get; set; } = new();
    public List<SearchItem> Groups { get; set; } = new();
    public List<SearchItem> Bots { get; set; } = new();
}
