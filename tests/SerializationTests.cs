/*
 * Checks how browse results are saved in and restored from a project. One test browses a
 * StandInServer, writes the node tree out through the "Roots2" value and reads it into a fresh
 * OpcUaInstanceInformation; another feeds a hand-built tree in the older "Roots" form and compares
 * the converted nodes with ones built directly; a third checks that other value names throw
 * ArgumentException. Node lists are compared both with Equals and with a printed form that
 * includes id, name, type and access at every depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Datasources;
using Opc.Ua;
using Opc.Ua.Server;
using Xunit;

namespace ELREVIA.OpcUaClientEditor.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void BrowseResultComesBackFromTheProjectUnchanged()
        {
            const string url = "opc.tcp://localhost:4840/serialization-tests";
            OpcUaInstanceInformation browsed;
            // The server only needs to live for the browse; the round trip below runs without it.
            using (new StandInServer(url, "Sample.NodeSet2.xml"))
            {
                var provider = new DatasourcesProvider();
                var settings = (ProviderSettings)provider.CreateSettings();
                settings.ServerURI = url;
                // Browses with empty credentials; the result arrives as the provider's single
                // AdditionalBrowseInfo item.
                provider.Browse(settings, new BrowseTests.Credentials(null, null), 0, Guid.Empty);
                browsed = (OpcUaInstanceInformation)provider.AdditionalBrowseInfo.Single();
            }

            // Round trip in three steps: get the stored value, let a fresh object create an empty
            // one, fill its roots and set it back.
            var stored = (Serialization4100.InstanceInformation)browsed.GetSerializableValue("Roots2");
            var restored = new OpcUaInstanceInformation();
            var created = (Serialization4100.InstanceInformation)restored.CreateSerializableValue("Roots2", null, null);
            created.Roots.AddRange(stored.Roots);
            restored.SetSerializableValue("Roots2", created);

            // Compared both by Equals and by printed form, so a difference in id, name, type name
            // or access at any depth shows in the failure message.
            Assert.Equal(browsed.RootInstances, restored.RootInstances);
            Assert.Equal(Describe(browsed.RootInstances), Describe(restored.RootInstances));
            // The array member prints zero-based bounds, so its dimensions survive the round trip.
            Assert.Contains(Describe(restored.RootInstances), d => d.EndsWith(" Matrix : ARRAY[0..1,0..2] OF T_DINT Read"));
        }

        /// <summary>
        /// Flattens a tree depth first, parent before children, into one line per node.
        /// </summary>
        private static IEnumerable<string> Describe(IEnumerable<ServerNodeDescription> nodes) =>
            nodes.SelectMany(n => new[] { $"{n.NodeId} {n.Variable.Name} : {n.Variable.Type.Name} {n.Variable.MaximalAccess}" }
                .Concat(Describe(n.Children)));

        [Fact]
        public void OldProjectsConvertToTheSameNodes()
        {
            var speed = new Serialization4100.DataType { Kind = Serialization4100.TypeKind.Scalar, TypeClass = TypeClass.T_LREAL };
            var mode = new Serialization4100.DataType
            {
                Kind = Serialization4100.TypeKind.Enumeration,
                Name = "Mode",
                Values = { new Serialization4100.EnumerationValue { Name = "Off", Value = 0 }, new Serialization4100.EnumerationValue { Name = "On", Value = 1 } }
            };
            // Dimensions 2 and 3 over LREAL should come back as OpcUaArrayDimension(2) and (3)
            // over LReal.
            var matrix = new Serialization4100.DataType { Kind = Serialization4100.TypeKind.Array, Base = speed, Dimensions = { 2, 3 } };
            var members = new[] { ("Speed", speed), ("Mode", mode), ("Matrix", matrix) };
            var motor = new Serialization4100.DataType
            {
                Kind = Serialization4100.TypeKind.Structure,
                Name = "Motor",
                Members = members.Select(m => new Serialization4100.Variable { Name = m.Item1, Type = m.Item2, Access = BrowseAccess.Read }).ToList()
            };
            // Old-format tree: one root with the structure type and ReadWrite access, and one
            // child per member with Read access; node ids are strings carrying a namespace URI.
            var old = new List<Serialization4000.OpcUaVariable>
            {
                new Serialization4000.OpcUaVariable
                {
                    Name = "Motor", NodeId = "nsu=urn:sample;s=Motor", Type = motor, Access = BrowseAccess.ReadWrite,
                    Children = members.Select(m => new Serialization4000.OpcUaVariable
                    {
                        Name = m.Item1, NodeId = "nsu=urn:sample;s=Motor." + m.Item1, Type = m.Item2, Access = BrowseAccess.Read
                    }).ToList()
                }
            };

            var information = new OpcUaInstanceInformation();
            // Setting "Roots" converts the old list into RootInstances.
            information.SetSerializableValue("Roots", old);

            // The enumeration is expected with Int32 as its base type, though the old form names
            // none.
            var expectedMembers = new[]
            {
                new OpcUaVariable("Speed", OpcUaScalarTypeBuiltIn.LReal, BrowseAccess.Read),
                new OpcUaVariable("Mode", new OpcUaEnumerationType("Mode", new[] { new EnumValue(0, "Off"), new EnumValue(1, "On") }, OpcUaScalarTypeBuiltIn.Int32), BrowseAccess.Read),
                new OpcUaVariable("Matrix", new OpcUaArrayType(OpcUaScalarTypeBuiltIn.LReal, new[] { new OpcUaArrayDimension(2), new OpcUaArrayDimension(3) }), BrowseAccess.Read)
            };
            // String ids with a namespace URI are expected as string NodeIds in namespace index 1
            // carrying that URI; the member nodes have no children of their own.
            var expected = new ServerNodeDescription(new ExpandedNodeId(new NodeId("Motor", 1), "urn:sample"),
                new OpcUaVariable("Motor", new OpcUaStructuredType("Motor", expectedMembers), BrowseAccess.ReadWrite),
                expectedMembers.Select(m => new ServerNodeDescription(new ExpandedNodeId(new NodeId("Motor." + m.Name, 1), "urn:sample"), m,
                    new ServerNodeDescription[0])).ToArray());
            Assert.Equal(new[] { expected }, information.RootInstances);
            // The root keeps ReadWrite as its maximal access even though every member is only
            // Read.
            Assert.Equal(BrowseAccess.ReadWrite, information.RootInstances[0].Variable.MaximalAccess);
        }

        [Fact]
        public void UnknownValueNamesAreRefused()
        {
            // Only "Roots2" can be read, "Roots" is refused for reading, and "Roots3" is unknown
            // to both set and create.
            var information = new OpcUaInstanceInformation(new ServerNodeDescription[0]);
            Assert.Throws<ArgumentException>(() => information.GetSerializableValue("Roots"));
            Assert.Throws<ArgumentException>(() => information.SetSerializableValue("Roots3", null));
            Assert.Throws<ArgumentException>(() => information.CreateSerializableValue("Roots3", null, null));
        }
    }
}
