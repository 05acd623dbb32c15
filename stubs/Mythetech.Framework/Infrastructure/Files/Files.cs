// Stand-in for the maker's Mythetech.Framework: host file services, which a browser host does not have.
using System.IO.Enumeration;
using Microsoft.Extensions.Logging;
using MudBlazor;

namespace Mythetech.Framework.Infrastructure.Files;

/// <summary>
/// A file-type choice in an open-file dialog, e.g. ("Plugin DLLs", ["*.dll"]).
/// </summary>
public record FileFilter(string Name, string[] Patterns);

/// <summary>
/// Asks the user for files to open.
/// </summary>
public interface IFileOpenService
{
    Task<string[]> OpenFileAsync(string title, string? initialDirectory, bool multiSelect, FileFilter[] filters);
}

/// <summary>
/// Shows a folder in the system's file manager.
/// </summary>
public interface IShowFileService
{
    Task ShowFolderAsync(string path);
}

/// <summary>
/// Asks for one path in a dialog in the page, as a browser has no native file dialog. Cancel, a
/// blank path or one that matches no filter gives no path.
/// </summary>
public class PathDialogFileOpenService(IDialogService dialogs) : IFileOpenService
{
    public async Task<string[]> OpenFileAsync(string title, string? initialDirectory, bool multiSelect, FileFilter[] filters)
    {
        var parameters = new DialogParameters { { nameof(FilePathDialog.FilePath), initialDirectory ?? "" } };
        var dialog = await dialogs.ShowAsync<FilePathDialog>(title, parameters, new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        if (await dialog.Result is not { Canceled: false, Data: string path } || string.IsNullOrWhiteSpace(path)) return [];
        path = path.Trim();
        return filters.Length == 0 || filters.SelectMany(f => f.Patterns)
            .Any(pattern => FileSystemName.MatchesSimpleExpression(pattern, Path.GetFileName(path))) ? [path] : [];
    }
}

/// <summary>
/// Records and logs the folder asked for.
/// </summary>
public class LoggingShowFileService(ILogger<LoggingShowFileService>? logger = null) : IShowFileService
{
    public string? LastShownFolder { get; private set; }

    public Task ShowFolderAsync(string path)
    {
        LastShownFolder = path;
        if (logger is null) Console.WriteLine($"Folder: {path}");
        else logger.LogInformation("Folder: {Path}", path);
        return Task.CompletedTask;
    }
}
