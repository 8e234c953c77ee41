/*
 * Holds the root node descriptions found by a browse and lets the archive store them. Values are
 * written under the name Roots2 in the Serialization4100 format, while reading also accepts the
 * older Roots name in the Serialization4000 format, so data saved under either name loads into
 * RootInstances. The archive asks CreateSerializableValue for an empty container per name, fills
 * it, and hands it back through SetSerializableValue.
 */
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.DataSourcesObject.Provider;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    [TypeGuid("{97E1283C-53B0-451A-92D7-BB82FF89C520}"), StorageVersion("4.0.0.0")]
    public class OpcUaInstanceInformation : IAdditionalBrowseInfo, IArchivable5
    {
        static readonly string[] SERIALIZABLE_VALUE_NAMES = new[]
        {
            "Roots2"
        };

        public OpcUaInstanceInformation() { }
        public OpcUaInstanceInformation(IEnumerable<ServerNodeDescription> rootInstances)
        {
            // Copies the sequence into an array, so later changes to the source are not seen; a
            // null argument throws.
            RootInstances = rootInstances.ToArray();
        }

        public string GetGVLDeclarationSTSnippet()
        {
            return null;
        }

        [DefaultDuplication(DuplicationMethod.Reference)]
        public ServerNodeDescription[] RootInstances { get; set; }

        #region IArchivable5 Members

        public string[] SerializableValueNames => SERIALIZABLE_VALUE_NAMES;

        /// <summary>
        /// Only Roots2 is written and the legacy name is never produced, so saving stores old data
        /// in the newer format.
        /// </summary>
        public object GetSerializableValue(string stValueName)
        {
            if (stValueName == SERIALIZABLE_VALUE_NAMES[0])
            {
                return Serialization4100.FromDomain(RootInstances);
            }

            // Unknown names throw ArgumentException whose message is the parameter name.
            throw new System.ArgumentException(nameof(stValueName));
        }

        public string[] GetSerializableValueNames(IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            return SERIALIZABLE_VALUE_NAMES;
        }

        public object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            return GetSerializableValue(stValueName);
        }

        public void SetSerializableValue(string stValueName, object value)
        {
            if (stValueName == SERIALIZABLE_VALUE_NAMES[0])
            {
                RootInstances = Serialization4100.ToDomain(value);
            }
            else if (stValueName == "Roots") // old property
            {
                // Converts the legacy format into the same array type, so the rest of the code
                // never sees the old representation.
                RootInstances = Serialization4000.ToDomain(value);
            }
            else
            {
                throw new System.ArgumentException(nameof(stValueName));
            }
        }

        public void SetSerializableValue(string stValueName, object value, IArchiveReporter reporter)
        {
            SetSerializableValue(stValueName, value);
        }

        public void BeforeSerialize()
        {
            //Do Nothing
        }

        public void BeforeSerialize(IArchiveVersionInfo info)
        {
            //Do Nothing
        }

        /// <summary>
        /// There is nothing to rebuild after loading, because SetSerializableValue already
        /// converted the data.
        /// </summary>
        public void AfterDeserialize()
        {
        }

        public object CreateSerializableValue(string valueName, byte[] nesting, IArchiveReporter reporter)
        {
            if (valueName == SERIALIZABLE_VALUE_NAMES[0])
            {
                // The container type for each name must match what SetSerializableValue later
                // converts: the newer container for Roots2, a list of legacy variables for Roots.
                return new Serialization4100.InstanceInformation();
            }
            else if (valueName == "Roots") // old property
            {
                return new List<Serialization4000.OpcUaVariable>();
            }

            throw new System.ArgumentException(nameof(valueName));
        }

        public GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info,
            bool forceLegacy, IArchiveReporter reporter)
        {
            //Promise that the generic collections in the serialization layer will explicitly implement the interface
            return GenericCollectionSerializationMode.All;
        }

        #endregion
    }
}
