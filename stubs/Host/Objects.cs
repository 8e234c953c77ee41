// Stand-in for the host's component and object API (ELREVIA development environment): type identity,
// storage attributes and the archiving interface. The host's archive itself is not rebuilt.
using System;

namespace _3S.ElreVia.Core.Components
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string guid) => Guid = new Guid(guid);

        public Guid Guid { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class StorageVersionAttribute : Attribute
    {
        public StorageVersionAttribute(string version) => Version = version;

        public string Version { get; }
    }
}

namespace _3S.ElreVia.Core.Objects
{
    public class GenericObject2
    {
    }

    public interface IObjectManager20
    {
    }

    public enum DuplicationMethod
    {
        Copy,
        Reference
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DefaultDuplicationAttribute : Attribute
    {
        public DefaultDuplicationAttribute(DuplicationMethod method) => Method = method;

        public DuplicationMethod Method { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DefaultSerializationAttribute : Attribute
    {
        public DefaultSerializationAttribute(string name) => Name = name;

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class StorageDefaultValueAttribute : Attribute
    {
        public StorageDefaultValueAttribute(object value) => Value = value;

        public object Value { get; }
    }

    public interface IArchiveVersionInfo
    {
    }

    public interface IArchiveReporter
    {
    }

    public enum GenericCollectionSerializationMode
    {
        None,
        All
    }

    public interface IArchivable5
    {
        string[] SerializableValueNames { get; }
        object GetSerializableValue(string stValueName);
        string[] GetSerializableValueNames(IArchiveVersionInfo info, IArchiveReporter reporter);
        object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter);
        void SetSerializableValue(string stValueName, object value);
        void SetSerializableValue(string stValueName, object value, IArchiveReporter reporter);
        void BeforeSerialize();
        void BeforeSerialize(IArchiveVersionInfo info);
        void AfterDeserialize();
        object CreateSerializableValue(string valueName, byte[] nesting, IArchiveReporter reporter);
        GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter);
    }
}
