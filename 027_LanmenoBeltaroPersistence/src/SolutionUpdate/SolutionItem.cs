/*
 * Wraps the files and directories of a solution on disk, whose names take the form name.itemType,
 * so updates can walk folders, read and rewrite JSON files and create new items. Name is the text
 * before the first dot and ItemType is everything after it. Folder enumeration hits the disk on
 * each call and wraps every entry anew, and lookups match both parts of the name.
 */
using System.IO;
using System.Text.Json.Nodes;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate;

internal abstract class SolutionItem<FileSystemType> where FileSystemType : FileSystemInfo
{
    protected SolutionItem(FileSystemType fileSystemInfo)
    {
        FileSystemInfo = fileSystemInfo;
    }

    protected FileSystemType FileSystemInfo { get; }

    /// <summary>
    /// For 'orders.function.json' the first dot is at index 6, so Name is 'orders'.
    /// </summary>
    public string Name => FileSystemInfo.Name.Substring(0, FileSystemInfo.Name.IndexOf('.'));

    public string ItemType
    {
        get
        {
            var fullName = FileSystemInfo.Name;
            // For 'orders.function.json' this gives 7 and ItemType 'function.json'; with no dot
            // IndexOf returns -1, the start becomes 0 and the whole name is returned.
            var charLocation = FileSystemInfo.Name.IndexOf('.') + 1;
            return fullName.Substring(charLocation, fullName.Length - charLocation);
        }
    }
}

internal class SolutionItemFile : SolutionItem<FileInfo>
{
    public SolutionItemFile(FileInfo fileInfo) : base(fileInfo)
    {
    }

    public JsonNode GetContent()
    {
        using var fileStream = FileSystemInfo.OpenRead();
        // JsonNode.Parse reads the whole stream before returning, so the node stays usable after
        // the stream is disposed.
        var reader = JsonNode.Parse(fileStream);

        return reader;
    }

    public void SetContent(JsonNode updatedJson)
    {
        // Create overwrites an existing file or makes a new one, so the previous content is
        // replaced entirely.
        using var fileStream = FileSystemInfo.Create();
        // Declared after the stream, the writer is disposed first, which flushes the buffered JSON
        // before the stream closes.
        using var writer = new System.Text.Json.Utf8JsonWriter(fileStream, new System.Text.Json.JsonWriterOptions()
        {
            Indented = true,
        });

        updatedJson.WriteTo(writer);
    }

    public void Delete()
    {
        FileSystemInfo.Delete();
    }
}

internal class SolutionItemFolder : SolutionItem<DirectoryInfo>
{
    public SolutionItemFolder(DirectoryInfo directoryInfo) : base(directoryInfo)
    {
    }

    public SolutionItemFolder Parent => new SolutionItemFolder(FileSystemInfo.Parent);

    public IEnumerable<SolutionItemFile> GetFiles() => FileSystemInfo.GetFiles()
        .Select(f => new SolutionItemFile(f));

    /// <summary>
    /// Single throws when no entry or more than one entry matches; TryGetFile covers items that may
    /// be absent.
    /// </summary>
    public SolutionItemFile GetFile(string name, string itemType) => GetFiles()
        .Single(f => f.Name == name && f.ItemType == itemType);

    public bool TryGetFile(string name, string itemType, out SolutionItemFile file)
    {
        // SingleOrDefault still throws if two entries share both name and item type.
        file = GetFiles().SingleOrDefault(f => f.Name == name && f.ItemType == itemType);
        return file != null;
    }

    public IEnumerable<SolutionItemFolder> GetFolders()
        => FileSystemInfo.GetDirectories().Select(f => new SolutionItemFolder(f));

    public SolutionItemFolder GetFolder(string name, string itemType) => GetFolders()
        .Single(f => f.Name == name && f.ItemType == itemType);

    public bool TryGetFolder(string name, string itemType, out SolutionItemFolder folder)
    {
        folder = GetFolders().SingleOrDefault(f => f.Name == name && f.ItemType == itemType);
        return folder != null;
    }

    public SolutionItemFile CreateSolutionItemFile(string name, string itemType)
    {
        // Only builds the path; nothing is written to disk until SetContent is called.
        return new SolutionItemFile(new FileInfo(Path.Combine(FileSystemInfo.FullName, name + "." + itemType)));
    }

    public SolutionItemFolder CreateSolutionItemFolder(string name, string itemType)
    {
        var folderInfo = new DirectoryInfo(Path.Combine(FileSystemInfo.FullName, name + "." + itemType));
        // DirectoryInfo.Create does nothing when the directory already exists.
        folderInfo.Create();

        return new SolutionItemFolder(folderInfo);
    }
}
