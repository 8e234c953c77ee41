// Stand-in for the host's library manager (ELREVIA development environment): required interface and
// placeholder library records, the placeholder resolution interfaces, and empty declarations of the
// library loader and placeholder resolution that no job reaches.
using System;
using System.Collections.Generic;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.TargetSettings;

namespace _3S.ElreVia.LibManObject
{
    public interface IRequiredLibrary
    {
    }

    public interface IRequiredInterfaceLibrary : IRequiredLibrary
    {
        string DisplayName { get; set; }
    }

    public interface IRequiredPlaceholderLibrary : IRequiredLibrary
    {
        string Placeholder { get; set; }
        string DefaultResolution { get; set; }
    }

    public interface IRequiredLibraryConsumer
    {
        string Consumer { get; }
        Type ManagedObjectType { get; }
        IEnumerable<IRequiredLibrary> RequiredLibraries { get; }
    }

    public interface ISecondLevelPlaceholderResolution
    {
        string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName,
            string stDefaultLibrary, out string stDefaultNamespace);
    }

    public interface ISecondLevelPlaceholderResolution2 : ISecondLevelPlaceholderResolution
    {
        string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName,
            string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo);
    }

    public interface ILibraryLoader12
    {
    }

    public interface ILibraryPlaceholderResolution
    {
    }

    [TypeGuid("{E68FCC77-9DC6-41A8-8FC7-31B748D1430C}")]
    public sealed class RequiredInterfaceLibrary : IRequiredInterfaceLibrary
    {
        public string DisplayName { get; set; }
    }

    [TypeGuid("{F1017399-080E-4D16-B7E1-BB2B7C01A2FE}")]
    public sealed class RequiredPlaceholderLibrary : IRequiredPlaceholderLibrary
    {
        public string Placeholder { get; set; }
        public string DefaultResolution { get; set; }
    }
}
