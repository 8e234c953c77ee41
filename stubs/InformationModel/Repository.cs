// Stand-in for the host's OPC UA information-model repository and loading service (ELREVIA development
// environment): installed NodeSet2 files, loaded through the stand-in server's loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using _3S.ElreVia.Core.Components;
using ELREVIA.OpcUaDataModel.Domain.OpcUaInformationModel;
using Opc.Ua.Server;

namespace ELREVIA.OpcUaInformationModelRepository
{
    /// <summary>
    /// An installed model: its display name (the file name) and its namespace URI (the file's first one).
    /// </summary>
    public sealed class InformationModelIdentification : IOpcUaInformationModelIdentification, IEquatable<InformationModelIdentification>
    {
        public InformationModelIdentification(string displayName, string namespaceUri)
        {
            DisplayName = displayName;
            NamespaceUri = namespaceUri;
        }

        public string DisplayName { get; }
        public string NamespaceUri { get; }

        public override bool Equals(object obj) => Equals(obj as InformationModelIdentification);

        public bool Equals(InformationModelIdentification other) =>
            other != null && other.DisplayName == DisplayName && other.NamespaceUri == NamespaceUri;

        public override int GetHashCode() => (DisplayName + "|" + NamespaceUri).GetHashCode();
    }

    [TypeGuid("{4CB34234-1961-4763-A415-A3FCC808CC9E}")]
    public sealed class InformationModelRepository : IOpcUaInformationModelRepository
    {
        private static readonly Dictionary<InformationModelIdentification, string> s_installed = new Dictionary<InformationModelIdentification, string>();

        /// <summary>
        /// Called by the host's stand-in to install a NodeSet2 file.
        /// </summary>
        public static IOpcUaInformationModelIdentification Install(string nodeSet2File)
        {
            XNamespace ns = "http://opcfoundation.org/UA/2011/03/UANodeSet.xsd";
            var namespaceUri = XDocument.Load(nodeSet2File).Root.Element(ns + "NamespaceUris")?.Element(ns + "Uri")?.Value;
            var identification = new InformationModelIdentification(Path.GetFileName(nodeSet2File), namespaceUri);
            s_installed[identification] = Path.GetFullPath(nodeSet2File);
            return identification;
        }

        public IEnumerable<IOpcUaInformationModelIdentification> InstalledModels => s_installed.Keys.ToArray();

        internal static string FileOf(IOpcUaInformationModelIdentification identification)
        {
            if (identification is InformationModelIdentification installed && s_installed.TryGetValue(installed, out var file))
            {
                return file;
            }

            throw new ArgumentException($"The information model {identification?.DisplayName} is not installed.", nameof(identification));
        }
    }

    [TypeGuid("{6D6DC677-1077-4BAC-939E-85E533BD86EE}")]
    public sealed class InformationModelService : IInformationModelService
    {
        public IInformationModel LoadForUri(IOpcUaInformationModelIdentification identification) =>
            new InformationModel(AddressSpace.Load(InformationModelRepository.FileOf(identification)));
    }
}
