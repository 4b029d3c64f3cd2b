namespace Lanmeno.IxnoTo.Icons
{
    /// <summary>
    /// Each member name is part of a resource key, so renaming one needs the matching key in
    /// IconResources.xaml renamed too.
    /// </summary>
    public enum AppIcon
    {
        Blank,
        Breakpoint,
        BreakpointDimmed,
        CircledInformation,
        CircledTick,
        Copy,
        Custom,
        Cut,
        EditExpression,
        EditFields,
        EditList,
        EditText,
        Event,
        ExecutionPathLoop,
        ExecutionPathSingle,
        FolderClose,
        FolderOpen,
        Kebab,
        Kebab_White,
        Beltaro,
        Packages,
        Process,
        TestFunction,
        ServiceFunction,
        Settings,
        Solution,
        ValidationError,
        ValidationWarning,
        Search,
        SearchClear,
        CustomPropertyEditor,
        TestProject,
        Busy,
        Waiting,
        CurrentFailed,
        CurrentPassed,
        PreviousFailed,
        PreviousPassed,
        NoResult
    }
}
