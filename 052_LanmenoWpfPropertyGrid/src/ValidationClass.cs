namespace Lanmeno.Wpf.PropertyGrid
{
    /// <summary>
    /// The kind of a <see cref="ValidationOutcome"/>.
    /// </summary>
    public enum ValidationClass
    {
        Information,
        Warning,
        Error
    }
}
