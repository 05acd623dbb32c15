// Stand-in for the maker's Mythetech.Framework: host file services, which a browser host does not have.
using System.IO.Enumeration;
using Microsoft.Extensions.Logging;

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
/// Answers the next open-file request with the paths set beforehand (none when nothing is set),
/// keeping those that match a filter, and only the first unless several may be selected.
/// </summary>
public class PresetFileOpenService : IFileOpenService
{
    private string[] _next = [];

    public void SetNextPaths(params string[] paths) => _next = paths;

    public Task<string[]> OpenFileAsync(string title, string? initialDirectory, bool multiSelect, FileFilter[] filters)
    {
        var paths = Interlocked.Exchange(ref _next, []).Where(path => filters.Length == 0 || filters
            .SelectMany(f => f.Patterns)
            .Any(pattern => FileSystemName.MatchesSimpleExpression(pattern, Path.GetFileName(path))));
        return Task.FromResult((multiSelect ? paths : paths.Take(1)).ToArray());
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
