/*
 * Builds a data model of variables and data types from an OPC UA address space, read either
 * through a live client or from an offline information model. InstanceMapper<TNode> walks nodes
 * through an IAbstractBrowser<TNode>: starting at the browser's root, it maps each component to a
 * ServerNodeDescription and recurses into objects and non-built-in scalars. Each variable becomes
 * a scalar, array, enumeration or structure, and each created type goes through one SharedTypeSet.
 * Per-node mapping errors become DataModelMessage entries, and the walk moves on to the next node.
 * InformationModelBrowser adapts an IInformationModel to the browser interface; the static
 * InstanceMapper chooses the browser and wraps client errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.DataSourcesObject;
using _3S.ElreVia.DataSourcesObject.Provider;
using _3S.ElreVia.Utilities;
using ELREVIA.OpcUaDataModel.Domain;
using ELREVIA.OpcUaDataModel.Domain.IecTypeMapping;
using ELREVIA.OpcUaDataModel.Domain.OpcUaInformationModel;
using ELREVIA.OpcUaClientEditor.Domain;
using ELREVIA.OpcUaClientEditor.Utilities;
using Opc.Ua;
using ModelNodeExtensions = ELREVIA.OpcUaDataModel.Domain.OpcUaInformationModel.AddressSpaceNodeExtensions;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    public class DataModelInformation : IDataModelInformation, IVariablesAndDataTypes
    {
        /// <summary>
        /// Holds no nodes, types or messages; GetInstances returns it when the user aborts after
        /// the root's components are read.
        /// </summary>
        public static DataModelInformation Empty()
        {
            return new DataModelInformation(Enumerable.Empty<ServerNodeDescription>(), Enumerable.Empty<IOpcUaType>(),
                Enumerable.Empty<IDataModelMessage>());
        }

        /// <summary>
        /// Carries only the given messages; the params array may be empty.
        /// </summary>
        public static DataModelInformation Failed(params IDataModelMessage[] errors)
        {
            return new DataModelInformation(Enumerable.Empty<ServerNodeDescription>(), Enumerable.Empty<IOpcUaType>(), errors);
        }
        public DataModelInformation(IEnumerable<ServerNodeDescription> toplevelNodes,
            IEnumerable<IOpcUaType> dataTypes, IEnumerable<IDataModelMessage> messages)
        {
            if (toplevelNodes == null) throw new ArgumentNullException("toplevelNodes");
            if (dataTypes == null) throw new ArgumentNullException("dataTypes");

            // The sequences are stored as given, so a lazy query passed in would be re-evaluated
            // on each enumeration; GetInstances passes arrays.
            TopLevelNodes = toplevelNodes;
            DataTypes = dataTypes;
            Messages = messages;
        }

        public DataModelInformationFlags Flags
        {
            // Every instance reports this same single flag, whatever it contains.
            get { return DataModelInformationFlags.GenerateDataAreaParam; }
        }

        public IEnumerable<IDataModelMessage> Messages { get; private set; }


        public IEnumerable<IVariable> ToplevelVariables
        {
            // Projects each top-level description to its variable on each enumeration, keeping the
            // order of TopLevelNodes.
            get { return TopLevelNodes.Select(n => n.Variable); }
        }

        public IEnumerable<ServerNodeDescription> TopLevelNodes { get; private set; }
        public IEnumerable<IDataType> DataTypes { get; private set; }

        public void FillObject(IDataSourceObject dso)
        {
        }
    }

    public class DataModelMessage : IDataModelMessage
    {
        public DataModelMessage(string text, Severity severity)
        {
            Text = text;
            Severity = severity;
        }

        public string Text { get; private set; }
        public Severity Severity { get; private set; }

        public override string ToString()
        {
            // For example, a warning with text "X" prints as "Warning: X".
            return String.Format("{0}: {1}", Severity, Text);
        }
    }

    /// <summary>
    /// An adapter that allows a browse over an information model.
    /// </summary>
    public class InformationModelBrowser : IAbstractBrowser<IAddressSpaceNode>
    {
        public IInformationModel Model { get; private set; }
        public IDictionary<ushort, string> NamespaceTable { get; private set; }

        public InformationModelBrowser(IInformationModel model)
        {
            Model = model;
            NamespaceTable = model.NamespaceTable();
        }

        #region IAbstractBrowser<IAddressSpaceNode> Members

        public IAddressSpaceNode Root
        {
            // Browsing starts at the standard Objects folder, which is looked up by the string
            // form of its node id.
            get { return Model.NodeForId(ObjectIds.ObjectsFolder.ToString()); }
        }

        public IEnumerable<string> ExceptionsWhileBrowsing
        {
            // An offline model reports no browse exceptions, so GetInstances adds no warnings from
            // this browser.
            get { return Enumerable.Empty<string>(); }
        }

        public IEnumerable<IAddressSpaceNode> GetComponents(IAddressSpaceNode node, IProgressCallback abortSource)
        {
            // Components flagged optional or placeholder are dropped, so only components with
            // neither flag set are mapped.
            return APEnvironment.NodeExpansionService.ComponentsOfObjectNodeFlat(Model, node)
                .Where(n=>
                    !(n.IsOptional || n.IsPlaceholder));
        }

        public BrowseAccess GetAccessLevel(IAddressSpaceNode node)
        {
            // A variable gets Read and/or Write from its CurrentRead and CurrentWrite bits; with
            // neither bit set it yields None. Every other node class counts as ReadWrite. For
            // example, a variable with only CurrentWrite yields Write, which CreateInstance
            // rejects.
            if (node.NodeClass() == NodeClass.Variable)
            {
                var access = BrowseAccess.None;
                if ((node.AccessLevel & AccessLevels.CurrentRead) != 0) access |= BrowseAccess.Read;
                if ((node.AccessLevel & AccessLevels.CurrentWrite) != 0) access |= BrowseAccess.Write;
                return access;
            }
            return BrowseAccess.ReadWrite;
        }

        public string GetBaseName(IAddressSpaceNode node)
        {
            return node.DisplayName;
        }

        public ExpandedNodeId GetNodeId(IAddressSpaceNode node)
        {
            return node.NodeId(NamespaceTable);
        }

        public bool IsVariable(IAddressSpaceNode node, out int valueRank, out IEnumerable<uint> dimensions,
            out IEnumerable<NodeId> dataType, out string typeName)
        {
            if (node.NodeClass() == NodeClass.Variable)
            {
                valueRank = node.Dimensionality.ValueRank;
                dimensions = node.Dimensionality.Dimensions;
                dataType = GetDataTypes(node);
                // The type name is the display name of the variable's type node, which
                // CreateStructuredInstance and CreateEnumerationType later use as a type name.
                typeName = APEnvironment.NodeTypeService.TypeOfNode(Model, node).DisplayName;
                return true;
            }
            valueRank = 0;
            dimensions = default(IEnumerable<uint>);
            dataType = default(IEnumerable<NodeId>);
            typeName = default(string);
            return false;
        }

        /// <summary>
        /// Yields the variable's own type node id first, then its base types in the order
        /// BaseTypesOfNode gives them. The sequence is lazy, so Any in TryBrowseValueType stops
        /// looking up types at the first match.
        /// </summary>
        private IEnumerable<NodeId> GetDataTypes(IAddressSpaceNode node)
        {
            var typeNode = APEnvironment.NodeTypeService.TypeOfNode(Model, node);

            yield return typeNode.NodeId();
            foreach (var t in APEnvironment.NodeTypeService.BaseTypesOfNode(Model, typeNode))
            {
                yield return t.NodeId();
            }
        }

        public bool IsObject(IAddressSpaceNode node, out string typeName)
        {
            if (node.NodeClass() == NodeClass.Object)
            {
                // For objects, the reported type name is the node's own display name; it becomes
                // the name of the structured type built from its components.
                typeName = node.DisplayName;
                return true;
            }

            typeName = default(string);
            return false;
        }

        public BuiltInType TryBrowseValueType(IAddressSpaceNode variablenode)
        {
            // Returns Int32 only when some type in the variable's type chain is itself typed as
            // Enumeration. A non-variable node, no match, or a ServiceResultException during the
            // check all give Null.
            try
            {
                int valueRank;
                IEnumerable<uint> dimensions;
                IEnumerable<NodeId> dataType;
                string typeName;

                if (IsVariable(variablenode, out valueRank, out dimensions, out dataType, out typeName) &&
                    dataType.Any(CheckForEnumeration))
                {
                    return BuiltInType.Int32;
                }
            }
            catch (ServiceResultException)
            {
            }
            return BuiltInType.Null;
        }

        public IEnumerable<EnumValue> TryBrowseEnumerationValues(IAddressSpaceNode variablenode, IProgressCallback abortSource)
        {
            int valueRank;
            IEnumerable<uint> dimensions;
            IEnumerable<NodeId> dataType;
            string typeName;

            if (IsVariable(variablenode, out valueRank, out dimensions, out dataType, out typeName))
            {
                // Only the first id in the chain, the variable's own type node, is searched for
                // EnumValues or EnumStrings components.
                var enumTypeNode = Model.NodeForId(dataType.First().ToString());
                var enumValuesNode =
                    GetComponents(enumTypeNode, abortSource).FirstOrDefault(x => x.BrowseNameFormatted == "EnumValues");
                var enumStringsNode =
                    GetComponents(enumTypeNode, abortSource).FirstOrDefault(x => x.BrowseNameFormatted == "EnumStrings");
                // The two properties only gate the lookup; the values themselves come from
                // ValuesOfEnum on the type node. If neither is present, the result is an empty
                // array, and CreateEnumerationType then falls back to the plain base type.
                if (enumValuesNode != null || enumStringsNode != null)
                {
                    return APEnvironment.NodeExpansionService.ValuesOfEnum(Model, enumTypeNode)
                        .Select(x => new EnumValue(x.Value, x.Name));
                }
            }

            return new EnumValue[0];
        }

        private bool CheckForEnumeration(NodeId test)
        {
            // Resolves the candidate data type node and checks whether its own type node id equals
            // the standard Enumeration data type id; a null type node gives false.
            var typeNode = Model.NodeForId(test.ToString());
            var enumTypeNode = APEnvironment.NodeTypeService.TypeOfNode(Model, typeNode);
            return (enumTypeNode != null) && GetNodeId(enumTypeNode) == DataTypeIds.Enumeration;
        }

        public bool IsVolatileNode(IAddressSpaceNode node)
        {
            // Node is volatile, we can't watch.
            if (ObjectIds.Server_ServerDiagnostics_SessionsDiagnosticsSummary.Equals(node.NodeId()))
                return true;

            // The type requirements may prohibit to create a valid mirror for the structured type.
            var variable = node as Opc.Ua.VariableNode;
            if (variable != null && DataTypeIds.SubscriptionDiagnosticsDataType.Equals(variable.DataType))
                return true;

            return false;
        }

        #endregion
    }

    /// <summary>
    /// Messages and SharedDataTypes accumulate and are never cleared, so each GetInstances call on
    /// one instance also carries what earlier calls added.
    /// </summary>
    public sealed class InstanceMapper<TNode>
    {
        private readonly IProgressCallback _progress;

        public IAbstractBrowser<TNode> Browser
        {
            get; private set;
        }

        public List<DataModelMessage> Messages
        {
            get; private set;
        }

        /// <summary>
        /// Collects every type created during mapping. Callers always keep the value Add returns,
        /// not the object they passed in, and treat a null return as no usable type.
        /// </summary>
        public SharedTypeSet SharedDataTypes
        {
            get;
            private set;
        }

        public InstanceMapper(IAbstractBrowser<TNode> browser, IProgressCallback progress)
        {
            this.Browser = browser ?? throw new ArgumentNullException("browser");
            this._progress = progress ?? throw new ArgumentNullException("progress");
            this.Messages = new List<DataModelMessage>();
            this.SharedDataTypes = new SharedTypeSet();
        }

        public DataModelInformation GetInstances()
        {
            try
            {
                // The progress task is reset to zero before the potentially long read of the
                // root's components.
                _progress.NextTask(String.Format(Strings.ProgressBar_ReadingComponents, Browser.Root), 0, "");
                var nodes = Browser.GetComponents(Browser.Root, _progress);
                _progress.TaskProgress(null, 0);
                // Abort is checked once after the root is read; when aborting, nothing is mapped
                // and an empty result is returned, while the finally block still logs any
                // messages.
                if (_progress.Aborting)
                {
                    return DataModelInformation.Empty();
                }
                var toplevelNodes = SafeCreateNodes(nodes);
                // Structured type names are escaped only after the whole tree is mapped, so every
                // structured type, nested ones included, passes through one fresh identifier
                // creator.
                EscapeDataTypeNames();

                // Append any exceptions thrown while browsing to messages
                foreach (var e in Browser.ExceptionsWhileBrowsing)
                {
                    Messages.Add(new DataModelMessage(e, Severity.Warning));
                }

                return new DataModelInformation(toplevelNodes, SharedDataTypes.ToArray(), Messages.ToArray());
            }
            finally
            {
                // Runs on success, on abort and on exceptions, so collected messages reach the
                // debug log in each case.
                TryLogMessages(Messages);
            }
        }

        private static void TryLogMessages(List<DataModelMessage> messages)
        {
            try
            {
                // Writes only when there are messages and the ELREVIA_DATASOURCE_OPCUA_DEBUG
                // environment variable is set; its value is taken as a directory and the log file
                // name is appended to it.
                if (messages != null && messages.Count > 0)
                {
                    var debugPath = Environment.GetEnvironmentVariable("ELREVIA_DATASOURCE_OPCUA_DEBUG");
                    if (debugPath != null)
                    {
                        debugPath = System.IO.Path.Combine(debugPath, "ELREVIA_DATASOURCE_OPCUA_DEBUG_BROWSE.log");
                        // Each message becomes one line in the form "Severity: Text".
                        AuthFile.WriteAllLines(debugPath,
                            messages.Select(msg => String.Format("{0}: {1}", msg.Severity, msg.Text)).ToList());
                    }
                }
            }
            catch { }
        }

        private void EscapeDataTypeNames()
        {
            var escapeIdentifier = APEnvironment.CreateIecIdentifierCreator();

            foreach (var structuredType in SharedDataTypes.OfType<OpcUaStructuredType>())
            {
                structuredType.Name = escapeIdentifier.EscapedUniqueIdentifier(structuredType.Name);
            }
        }

        /// <summary>
        /// Protect us from exceptions during executing <see cref="CreateInstance"/>
        /// </summary>
        /// <param name="nodes">An enumeration of nodes to create a node description for each entry.</param>
        /// <returns>An array with the available node descriptions.</returns>
        private ServerNodeDescription[] SafeCreateNodes(IEnumerable<TNode> nodes)
        {
            // Each call gets a fresh creator, so names are escaped against their siblings in this
            // list only; nested structures call this method again with their own creator.
            var escapeIdentifier = APEnvironment.CreateIecIdentifierCreator();
            var result = new List<ServerNodeDescription>();
            foreach (var addressSpaceNode in nodes)
            {
                var instance = CreateInstance(addressSpaceNode, escapeIdentifier);
                // A failed node becomes a Problem message naming the node and the error, and
                // mapping continues with the next node.
                if (instance.HasError)
                {
                    var e = instance.Error;
                    var m = new DataModelMessage(String.Format(Strings.Error_FailedToMapVariableMessage, addressSpaceNode, e.Message), Severity.Problem);
                    Messages.Add(m);
                }
                else
                {
                    result.Add(instance.Value);
                }

                // Abort is checked after each node, so the nodes mapped so far, including the
                // current one, are still returned.
                if (_progress.Aborting)
                {
                    break;
                }
            }
            return result.ToArray();
        }

        private ErrorOr<ServerNodeDescription> CreateInstance(TNode node, IIecIdentifierCreator iecIdentCreator)
        {
            // Rejections come before any type work: volatile nodes, unsupported node id types, and
            // write-only access each yield an error instead of a description.
            if (Browser.IsVolatileNode(node))
            {
                return new MappingException("Cannot map volatile nodes.");
            }

            var baseName = Browser.GetBaseName(node);
            var escapedName = iecIdentCreator.EscapedUniqueIdentifier(baseName);
            var browseAccess = Browser.GetAccessLevel(node);
            var nodeId = Browser.GetNodeId(node);

            // Only numeric, string, GUID and opaque ids pass; any other IdType value is rejected.
            if (!IsSupportedNodeIdType(nodeId.IdType))
            {
                return new MappingException(String.Format("Unsupported node id type '{0}'.", nodeId.IdType));
            }

            
            // Only pure Write access is rejected; Read, ReadWrite and None all pass.
            if (browseAccess == BrowseAccess.Write)
            {
                return new MappingException("Cannot handle write only variable " + escapedName + ".");
            }

            string typeName;

            int valueRank;
            IEnumerable<uint> dimensions;
            IEnumerable<NodeId> dataType;
            // Nodes are tested as variables first and then as objects; any other node class, such
            // as a method, yields an error.
            if (Browser.IsVariable(node, out valueRank, out dimensions, out dataType, out typeName))
            {
                return CreateInstanceForVarNode(node, valueRank, dimensions, dataType, typeName, escapedName, browseAccess);
            }
            
            if (Browser.IsObject(node, out typeName))
            {
                return CreateStructuredInstance(typeName, node, escapedName, browseAccess);
            }

            return new MappingException(String.Format("Cannot handle node class of {0}.", node));
        }


        private ErrorOr<ServerNodeDescription> CreateInstanceForVarNode(TNode varNode, int valueRank,
            IEnumerable<uint> dimensions, IEnumerable<NodeId> dataType,
            string typeName, string varName, BrowseAccess browseAccess)
        {
            // TryMapBuiltInType receives the whole type chain; a null result means no built-in
            // match, which selects the enumeration, structure or error paths below.
            var scalarType = SharedDataTypes.Add(MappingHelper.TryMapBuiltInType(dataType));

            // In OPC UA, ValueRank -1 means scalar and 0 or more means an array, while -2, -3 and
            // other values fall through to the error below. For example, ValueRank 1 with
            // dimensions [10] becomes an array of ten elements.
            if (valueRank >= 0) // array
            {
                // The type of the array can either be builtin or an enumeration. The latter must be resolved explicitely.
                var nodeId = Browser.GetNodeId(varNode);
                if (scalarType == null)
                {
                    // An array whose element type is not built in is taken to be an enumeration;
                    // if the element value type cannot be browsed, the error from
                    // CreateEnumerationType is returned.
                    var enumerationType = CreateEnumerationType(typeName, varNode);
                    if (enumerationType.HasError)
                    {
                        return enumerationType.Error;
                    }

                    scalarType = enumerationType.Value;
                }
                return CreateArrayInstance(nodeId, dimensions, typeName, varName, browseAccess, scalarType);
            }
            else if (valueRank == -1) // scalar
            {
                if (scalarType != null)
                {
                    var nodeId = Browser.GetNodeId(varNode);
                    return CreateScalarInstance(nodeId, varName, browseAccess, scalarType);
                }
                // A scalar with no built-in type is mapped like an object, through its components.
                return CreateStructuredInstance(typeName, varNode, varName, browseAccess);
            }
            return new MappingException(String.Format("Cannot handle ValueRank={0}", valueRank));
        }


        private ErrorOr<ServerNodeDescription> CreateScalarInstance(ExpandedNodeId nodeId, string varName,
            BrowseAccess browseAccess, IOpcUaType scalarType)
        {
            var variable = new OpcUaVariable(varName, scalarType, browseAccess);
            return ErrorOr.FromValue(new ServerNodeDescription(nodeId, variable, new ServerNodeDescription[] { }));
        }


        private ErrorOr<ServerNodeDescription> CreateArrayInstance(ExpandedNodeId nodeId,
            IEnumerable<uint> dimensions,
            string typeName, string varName, BrowseAccess browseAccess, IOpcUaType baseType)
        {
            if (baseType == null)
                return new MappingException(String.Format("Type '{0}' is not supported as base type of arrays.", typeName));
            // Every dimension must be known and nonzero. For example, [3, 4] makes a 3 by 4 array,
            // while [] or [0] (length unknown) is rejected.
            if (!dimensions.Any() || !dimensions.All(v => v != 0))
                return new MappingException("Cannot handle arbitrary sized arrays.");
            var dimensionArr = dimensions.Select(v => new OpcUaArrayDimension(v)).ToArray();
            // The array type is registered in SharedDataTypes, and the instance Add returns is the
            // one the variable uses.
            var arrayType = SharedDataTypes.Add(new OpcUaArrayType(baseType, dimensionArr));
            var arrayVar = new OpcUaVariable(varName, arrayType, browseAccess);
            return ErrorOr.FromValue(new ServerNodeDescription(nodeId, arrayVar, new ServerNodeDescription[] {}));
        }

        private ErrorOr<ServerNodeDescription> CreateStructuredInstance(string name, TNode node, string varName, BrowseAccess browseAccess)
        {
            _progress.NextTask(String.Format(Strings.ProgressBar_ReadingComponents, node), 0, "");
            var comonents = Browser.GetComponents(node, _progress);
            _progress.TaskProgress(null, 0);
            // Checked after reading this node's components, so an abort during a nested read fails
            // only this node, and SafeCreateNodes then stops its own loop.
            if (_progress.Aborting)
            {
                return new MappingException("Operation cancelled by user.");
            }
            var components = SafeCreateNodes(comonents);
            var nodeId = Browser.GetNodeId(node);
            // A node with no mappable components, whether it has none or all of them failed, is
            // retried as an enumeration scalar; Apply2 chains the enumeration result into building
            // the scalar instance.
            if (components.Length == 0)
            {
                return ErrorOr.Apply2(CreateEnumerationType(name, node), type => CreateScalarInstance(nodeId, varName, browseAccess, type));
            }
            var variables = components.Select(m => m.Variable).ToArray();
            // Member variables keep the order of the successfully mapped components, and the same
            // descriptions become the children of the result.
            var structuredType = SharedDataTypes.Add(new OpcUaStructuredType(name, variables));
            var variable = new OpcUaVariable(varName, structuredType, browseAccess);
            return ErrorOr.FromValue(new ServerNodeDescription(nodeId, variable, components));
        }

        private ErrorOr<IOpcUaType> CreateEnumerationType(string typeName, TNode varNode)
        {
            // TryBrowseValueType yields Int32 for enumerations and Null otherwise; a null from
            // SharedDataTypes.Add means there is no value type, which gives the error below.
            var nistedEnumType = OpcUaScalarTypeBuiltIn.ByOpcUaType(Browser.TryBrowseValueType(varNode));
            var enumBaseType = SharedDataTypes.Add(nistedEnumType);
            if (enumBaseType == null)
            {
                return new MappingException("Empty structured type " + typeName + ".");
            }
            var enumValues = Browser.TryBrowseEnumerationValues(varNode, _progress);
            // Materialises the values once, since the browser may return a lazy query, and reuses
            // the array when one was returned.
            var checkEnum = enumValues as EnumValue[] ?? enumValues.ToArray();
            // With values, an enumeration type named typeName is registered and used. Without
            // values, the base scalar type is returned, so the variable maps as a plain number.
            if (checkEnum.Any())
            {
                var enumType = new OpcUaEnumerationType(typeName, checkEnum.ToArray(), enumBaseType);
                return ErrorOr.FromValue(SharedDataTypes.Add(enumType));
            }

            return ErrorOr.FromValue(enumBaseType);
        }

        private static bool IsSupportedNodeIdType(IdType idType)
        {
            switch (idType)
            {
                case IdType.Numeric:
                case IdType.String:
                case IdType.Guid:
                case IdType.Opaque:
                    return true;
                default:
                    return false;
            }
        }
    }
        
    public static class InstanceMapper
    {
        public static DataModelInformation FromClient(IProgressCallback progress, Client client)
        {
            try
            {
                // The client is passed as the browser over live Node objects.
                return new InstanceMapper<Node>(client, progress).GetInstances();
            }
            catch (ServiceResultException e)
            {
                // Service errors become a ClientException carrying a localized reason text; any
                // other exception is wrapped with a general browsing message.
                var fancyReason = ClientException.LocalicateServiceResult(e);
                throw new ClientException(String.Format(Strings.Error_BrowsingClient_ServiceResult, fancyReason, e));
            }
            catch (Exception e)
            {
                throw new ClientException(Strings.Error_BrowsingClient, e);
            }
        }

        public static DataModelInformation FromModel(IProgressCallback progress, IInformationModel model)
        {
            // Unlike FromClient, no exceptions are wrapped here, so errors from the offline model
            // propagate unchanged.
            var browser = new InformationModelBrowser(model);
            var instances = new InstanceMapper<IAddressSpaceNode>(browser, progress);
            return instances.GetInstances();
        }
    }
}
