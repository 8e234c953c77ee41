/*
 * Wraps an information model identification for display in a list box: ToString supplies the shown
 * text, and equality compares the wrapped identification, so two items around equal
 * identifications count as the same entry.
 */
using System;
using System.Collections.Generic;
using ELREVIA.OpcUaInformationModelRepository;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    public sealed class InformationModelIdListBoxItem : IEquatable<InformationModelIdListBoxItem>
    {
        public IOpcUaInformationModelIdentification ModelId { get; }

        public InformationModelIdListBoxItem(IOpcUaInformationModelIdentification id)
        {
            ModelId = id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as InformationModelIdListBoxItem);
        }

        public bool Equals(InformationModelIdListBoxItem other)
        {
            return other != null &&
                   EqualityComparer<IOpcUaInformationModelIdentification>.Default.Equals(ModelId, other.ModelId);
        }

        public override int GetHashCode()
        {
            // The hash follows ModelId plus a fixed offset, matching Equals; a null ModelId hashes
            // to the offset alone.
            return 1152744431 + EqualityComparer<IOpcUaInformationModelIdentification>.Default.GetHashCode(ModelId);
        }

        public override string ToString()
        {
            return ModelId.DisplayName;
        }
    }
}
