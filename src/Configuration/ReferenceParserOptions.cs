namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// RemovePropertyNamePrefix turns an accessor's name ("get_Bar") into its property's ("Bar").
    /// </summary>
    public enum ReferenceParserOptions
    {
        None,
        RemovePropertyNamePrefix
    }
}
