using System.IO;

namespace XSightService.Collectors.Utils;

public static class FileUtils
{
    /// <summary>
    /// Files matching the pattern in the directory and all its subdirectories. Folders that cannot
    /// be read are skipped, and a missing directory gives an empty list.
    /// </summary>
    public static IEnumerable<string> GetMatchingFiles(string directory, string searchPattern)
    {
        if (!Directory.Exists(directory)) return new List<string>();
        return Directory.EnumerateFiles(directory, searchPattern, new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true
        }).ToList();
    }
}
