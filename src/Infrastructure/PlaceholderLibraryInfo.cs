using _3S.ElreVia.DataSourcesObject.Provider;

namespace ELREVIA.OpcUaClientEditor.Infrastructure
{
    /// <summary>
    /// A library the data source needs, referenced through a placeholder with its default resolution.
    /// </summary>
    public sealed class PlaceholderLibraryInfo : ILibraryInfo
    {
        public PlaceholderLibraryInfo(string defaultResolution, string displayName, string placeholder)
        {
            DefaultResolution = defaultResolution;
            DisplayName = displayName;
            Placeholder = placeholder;
        }

        public string DefaultResolution { get; }

        public string DisplayName { get; }

        public string Placeholder { get; }
    }
}
