/*
 * Builds a tree of folder results in which every count is recomputed on each read by summing the
 * sub-folder results recursively. The count getters are virtual so that fixture results can add
 * their own tests on top. Sub-folders are only added through the internal methods, which lets code
 * in this assembly assemble the tree while callers outside see it as read-only.
 */
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

public class FolderResult
{
    private readonly List<FolderResult> subFolderResults;

    public FolderResult(string qualifiedPath)
    {
        this.subFolderResults = new List<FolderResult>();
        this.QualifiedPath = qualifiedPath;
    }

    public FolderResult(string qualifiedPath, IEnumerable<FolderResult> subFolderResults) : this(qualifiedPath)
    {
        this.AddSubFolderResults(subFolderResults);
    }

    public string QualifiedPath { get; }

    public IEnumerable<FolderResult> SubFolderResults => this.subFolderResults;

    /// <summary>
    /// Each read walks the whole subtree again and nothing is cached, so reading the three counts
    /// over a deep tree costs three full traversals.
    /// </summary>
    public int TotalTestCaseCount => this.GetTotalTestCaseCount();

    public int PassedTestCaseCount => this.GetPassedTestCaseCount();

    public int FailedTestCaseCount => this.GetFailedTestCaseCount();

    public TimeSpan RunTestsDuration { get; internal set; }

    internal void AddSubFolderResult(FolderResult subFolderResult)
    {
        this.subFolderResults.Add(subFolderResult);
    }

    internal void AddSubFolderResults(IEnumerable<FolderResult> subFolderResults)
    {
        this.subFolderResults.AddRange(subFolderResults);
    }

    /// <summary>
    /// A plain folder holds no tests of its own, so a folder with no sub-folders reports 0 and
    /// every count comes from the descendants.
    /// </summary>
    protected virtual int GetTotalTestCaseCount()
    {
        return this.SubFolderResults.Sum(subFolderResult => subFolderResult.TotalTestCaseCount);
    }

    protected virtual int GetPassedTestCaseCount()
    {
        return this.SubFolderResults.Sum(subFolderResult => subFolderResult.PassedTestCaseCount);
    }

    protected virtual int GetFailedTestCaseCount()
    {
        return this.SubFolderResults.Sum(subFolderResult => subFolderResult.FailedTestCaseCount);
    }
}
