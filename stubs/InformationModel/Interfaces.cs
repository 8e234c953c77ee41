// Stand-in for the host's OPC UA information-model services (ELREVIA development environment): the
// declarations the plug-in calls. The working stand-ins are in the other files of this folder.
using System.Collections.Generic;
using ELREVIA.OpcUaInformationModelRepository;

namespace ELREVIA.OpcUaInformationModelRepository
{
    public interface IOpcUaInformationModelIdentification
    {
        string DisplayName { get; }
        string NamespaceUri { get; }
    }

    public interface IOpcUaInformationModelRepository
    {
        IEnumerable<IOpcUaInformationModelIdentification> InstalledModels { get; }
    }
}

namespace ELREVIA.OpcUaDataModel.Domain.OpcUaInformationModel
{
    public interface IDimensionality
    {
        int ValueRank { get; }
        IEnumerable<uint> Dimensions { get; }
    }

    public interface IAddressSpaceNode
    {
        string DisplayName { get; }
        string BrowseNameFormatted { get; }
        byte AccessLevel { get; }
        IDimensionality Dimensionality { get; }
    }

    /// <summary>
    /// A child found by the node expansion service, with what its modelling rule says.
    /// </summary>
    public interface IExpandedNode : IAddressSpaceNode
    {
        bool IsOptional { get; }
        bool IsPlaceholder { get; }
    }

    public interface IInformationModel
    {
        IAddressSpaceNode NodeForId(string nodeId);
    }

    public interface IInformationModelService
    {
        IInformationModel LoadForUri(IOpcUaInformationModelIdentification identification);
    }

    public sealed class EnumerationValue
    {
        public EnumerationValue(long value, string name)
        {
            Value = value;
            Name = name;
        }

        public long Value { get; }
        public string Name { get; }
    }

    public interface INodeExpansionService3
    {
        IEnumerable<IExpandedNode> ComponentsOfObjectNodeFlat(IInformationModel model, IAddressSpaceNode node);
        IEnumerable<EnumerationValue> ValuesOfEnum(IInformationModel model, IAddressSpaceNode enumTypeNode);
    }

    public interface INodeTypeService
    {
        IAddressSpaceNode TypeOfNode(IInformationModel model, IAddressSpaceNode node);
        IEnumerable<IAddressSpaceNode> BaseTypesOfNode(IInformationModel model, IAddressSpaceNode typeNode);
    }
}
