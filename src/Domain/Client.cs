/*
 * Wraps an OPC UA client session so an editor can browse a server's address space. ConnectTo
 * checks the address and calls Connect, which builds the security and application configuration,
 * picks an endpoint and user token, and creates the Session; ConnectTo then caches the containment
 * reference types. The browsing members (Root, GetComponents, IsVariable, TryBrowseValueType,
 * TryBrowseEnumerationValues) all use that shared Session, and many of them record read or browse
 * failures as text in ExceptionsWhileBrowsing instead of throwing. BrowseAll follows paged browse
 * results through continuation points and serves the component, subtype and enumeration lookups.
 * Instances come only from ConnectTo, so a Session exists before any browsing call, and Dispose
 * closes it.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using ELREVIA.OpcUaClientEditor.Datasources;
using ELREVIA.OpcUaClientEditor.Utilities;
using Opc.Ua;
using Opc.Ua.Client;
using _3S.ElreVia.Core;
using _3S.ElreVia.DataSourcesObject;
using _3S.ElreVia.DataSourcesObject.Provider;

namespace ELREVIA.OpcUaClientEditor.Domain {
    /// <summary>
    /// Browser over OPC UA Node objects; one instance owns one Session, and every browsing call
    /// goes through it.
    /// </summary>
    public sealed class Client : IDisposable, IAbstractBrowser<Node> {
        private const string ApplicationName = "ELREVIA Datasource OpcUa Browser";

        /// <summary>
        /// Holds "Context(id), exception" strings from failed reads and browses. The shown code
        /// only adds to it, so it grows for the whole life of the client.
        /// </summary>
        private readonly List<string> _expectionsWhileBrowsing = new List<string>();

        /// <summary>
        /// Built once in the constructor around GetBaseType; GetDataTypes walks the supertype chain
        /// through this delegate.
        /// </summary>
        private readonly Func<NodeId, NodeId> GetBaseType_Memoized;

        private Session Session { get; set; }

        /// <summary>
        /// Organizes, HasComponent and HasProperty plus all their subtypes. ConnectTo fills it only
        /// after a successful connect, and GetComponents filters browse results against it.
        /// </summary>
        private NodeId[] HasComponentsReferences { get; set; }

        private Client() {
            GetBaseType_Memoized = Helpers.Memoize<NodeId, NodeId>(GetBaseType);
        }

        public IEnumerable<string> ExceptionsWhileBrowsing => _expectionsWhileBrowsing;

        /// <summary>
        /// Connect reports failures as a returned exception and does not throw them; this method
        /// maps them to thrown exceptions. A ServiceResultException gets the server's localized
        /// text, a ClientException is passed through, other errors are wrapped, and a user cancel
        /// returns null, so callers must handle a null client.
        /// </summary>
        public static async Task<Client> ConnectTo(IProviderCredentialsProvider credentialsProvider, string uriString,
            ProviderSettings providerSettings) {
            uriString = uriString.Trim();

            if (!Uri.TryCreate(uriString, UriKind.Absolute, out var uri)) {
                throw new ClientException(string.Format(Strings.Error_InvalidServerAddress, uriString));
            }

            var client = new Client();
            // A null timeout makes Connect use the library's default discovery timeout.
            var ex = await client.Connect(credentialsProvider, uri, providerSettings, null);
            if (null != ex) {
                // Disposed before throwing so a session that was partly set up is closed.
                client.Dispose();
                if (ex is ServiceResultException srex) {
                    string errText = ClientException.LocalicateServiceResult(srex);
                    throw new ClientException(
                        string.Format(Strings.Error_FailedToConnectToServer_ServiceResult, errText, uriString), ex);
                }
                if (ex is ClientException cex) {
                    throw cex;
                }
                if (ex is CancelledByUserException) {
                    return null;
                }

                throw new ClientException(string.Format(Strings.Error_FailedToConnectToServer, uriString), ex);
            }

            // Browsing the subtype tree needs the live session, so this runs only after Connect
            // succeeded.
            client.HasComponentsReferences =
                client.GetAllSubTypes(ReferenceTypeIds.Organizes, ReferenceTypeIds.HasComponent,
                    ReferenceTypeIds.HasProperty);
            return client;
        }

        /// <summary>
        /// One-shot discovery query; the using declaration disposes the discovery client when the
        /// method returns.
        /// </summary>
        public static EndpointDescriptionCollection? GetAvailableEndpoints(Uri endpointUri) {
            using var client = DiscoveryClient.Create(endpointUri);
            return client.GetEndpoints(null);
        }
        
        /// <summary>
        /// Every exception raised inside, including the ArgumentException and ClientException
        /// thrown below, is caught and returned. A null result therefore means Session was set. The
        /// order matters: the certificate validator must be ready before the endpoint is selected,
        /// and the user token policy before the session is created.
        /// </summary>
        public async Task<Exception?> Connect(IProviderCredentialsProvider credentialsProvider, Uri endpointUri, 
            ProviderSettings providerSettings, TimeSpan? operationTimeout) {
            try {
                // Security is on for any mode other than None. That choice also decides whether
                // SelectEndpoint prefers a secure endpoint and whether a client certificate is
                // loaded.
                var useSecurity = !Datasources.MessageSecurityMode.None.Equals(providerSettings.MessageSecurityMode);
                var securityConfiguration = CreateSecurityConfiguration(useSecurity, providerSettings);

                // ApplicationUri comes from the client certificate's alternative subject name;
                // with no certificate the helper receives null.
                var clientConfiguration = new ApplicationConfiguration {
                    ApplicationName = ApplicationName,
                    ApplicationUri = X509CertificateHelper.GetAlternativeSubjectName(securityConfiguration.ApplicationCertificate?.Certificate),
                    ProductUri = "https://opcua-browser.example",
                    ApplicationType = ApplicationType.Client,
                    ClientConfiguration = new ClientConfiguration(),
                    SecurityConfiguration = securityConfiguration
                };
                // The handler is attached before Update so that every validation during endpoint
                // selection and session creation goes through it.
                clientConfiguration.CertificateValidator.CertificateValidation += CertificateValidatorOnCertificateValidation;
                await clientConfiguration.CertificateValidator.Update(securityConfiguration);

                // The timeout is passed as whole milliseconds clamped to int, for example 30
                // seconds becomes 30000.
                var endpoint = CoreClientUtils.SelectEndpoint(endpointUri.AbsoluteUri, useSecurity,
                    operationTimeout.HasValue
                        ? Helpers.ClampedCast(operationTimeout.Value.TotalMilliseconds)
                        : CoreClientUtils.DefaultDiscoverTimeout);

                var endpointConfiguration = EndpointConfiguration.Create(clientConfiguration);
                var configuredEndpoint = new ConfiguredEndpoint(endpoint.Server, endpointConfiguration);
                configuredEndpoint.Update(endpoint);
                // The selected endpoint's policy and mode are overwritten with the configured
                // ones. The cast assumes the Datasources mode Id uses the same numbering as
                // Opc.Ua.MessageSecurityMode.
                configuredEndpoint.Description.SecurityPolicyUri = providerSettings.SecurityPolicy.Uri;
                configuredEndpoint.Description.SecurityMode = (Opc.Ua.MessageSecurityMode)providerSettings.MessageSecurityMode.Id;

                // determine the neccessary user-token kind
                UserTokenType requiredTokenType;
                // Only anonymous and user-name authentication are supported; any other kind
                // throws, and the catch below returns that exception.
                if (providerSettings.UserAuthentification is UserAuthentificationAnonymous) {
                    requiredTokenType = UserTokenType.Anonymous;
                }
                else if (providerSettings.UserAuthentification is UserAuthentificationNameAndRuntimePassword) {
                    requiredTokenType = UserTokenType.UserName;
                }
                else {
                    throw new ArgumentException($"Unsupported authentification type: {providerSettings.UserAuthentification}.");
                }

                // Keeps only the server's token policies of the required type; if none are
                // offered, connecting fails with a ClientException.
                var preferrdUserIdentities = endpoint.UserIdentityTokens
                    .Where(tok => tok.TokenType == requiredTokenType)
                    .OrderBy(x => x, new PreferredUserIdentityOrder())
                    .ToArray();
                if (preferrdUserIdentities.Length == 0) {
                    var usermsg = $"UserIdentity: {requiredTokenType}";
                    throw new ClientException(string.Format(Strings.Error_NoFittingEndpointAvailable, usermsg));
                }

                // The index must point into the endpoint's full UserIdentityTokens list, not into
                // the filtered array.
                configuredEndpoint.SelectedUserTokenPolicyIndex =
                    endpoint.UserIdentityTokens.IndexOf(preferrdUserIdentities.First());

                // if needed ask for username and password now
                UserIdentity userIdentity;
                if (configuredEndpoint.SelectedUserTokenPolicy.TokenType == UserTokenType.UserName) {
                    var unpAuthProvider = (UserAuthentificationNameAndRuntimePassword)providerSettings.UserAuthentification;
                    IProviderCredentialsUserPassword up;
                    bool cancel = false;

                    // The newer provider interface receives the configured user name as a hint;
                    // the older one is asked without it.
                    if (credentialsProvider is IProviderCredentialsProvider2 creds2) {
                        up = creds2.GetUsernameAndPassword(null, unpAuthProvider.UserName, null, ref cancel);
                    }
                    else {
                        up = credentialsProvider.GetUsernameAndPassword(null, ref cancel);
                    }
                    
                    // Cancel is returned rather than thrown; ConnectTo turns it into a null
                    // client.
                    if (cancel) {
                        return new CancelledByUserException();
                    }

                    // The entered user name must equal the configured one exactly, with an
                    // ordinal, case-sensitive comparison.
                    if (up.Username != unpAuthProvider.UserName) {
                        throw new ClientException(string.Format(Strings.Error_UsernameDoesNotFitConfiguration,
                            up.Username, unpAuthProvider.UserName));
                    }

                    userIdentity = new UserIdentity(up.Username, up.Password);
                }
                else {
                    userIdentity = new UserIdentity();
                }

                Session = await Session.Create(clientConfiguration, configuredEndpoint, false, ApplicationName, 0,
                    userIdentity, null);
                // A null session is reported as a failure, so callers never see a successful
                // result without a Session.
                if (Session == null) {
                    return new InvalidOperationException();
                }

                return null;
            }
            catch (Exception ex) {
                return ex;
            }
        }


        /// <summary>
        /// Ranks Anonymous before UserName before every other token type. Example:
        /// Compare(Anonymous, UserName) gives 0.CompareTo(1) = -1. CompareTo is used instead of
        /// subtracting the ids, which would overflow against int.MaxValue.
        /// </summary>
        public sealed class PreferredUserIdentityOrder : IComparer<UserTokenPolicy> {
            public int Compare(UserTokenPolicy x, UserTokenPolicy y) {
                return ToId(x.TokenType).CompareTo(ToId(y.TokenType));
            }

            public int ToId(UserTokenType x) {
                switch (x) {
                    case UserTokenType.Anonymous:
                        return 0;
                    case UserTokenType.UserName:
                        return 1;
                    default:
                        return int.MaxValue;
                }
            }
        }

        /// <summary>
        /// An application certificate is set only when security is on and a thumbprint is
        /// configured. If no certificate matches the thumbprint, the identifier still carries the
        /// thumbprint and the CurrentUser\My store path, but RawData and SubjectName stay null.
        /// </summary>
        private static SecurityConfiguration CreateSecurityConfiguration(bool bUseSecurity,
            ProviderSettings providerSettings) {
            CertificateIdentifier certId = null;
            if (bUseSecurity && !string.IsNullOrEmpty(providerSettings.ClientCertificateThumbprint)) {
                var certificate =
                    X509CertificateHelper.FindCertificateByThumbprint(providerSettings.ClientCertificateThumbprint,
                        out var _);
                byte[] certificateData = null;
                if (certificate != null) {
                    certificateData = certificate.RawData;
                }

                certId = new CertificateIdentifier {
                    RawData = certificateData,
                    StoreType = CertificateStoreType.X509Store,
                    Thumbprint = providerSettings.ClientCertificateThumbprint,
                    StorePath = @"CurrentUser\My",
                    SubjectName = certificate?.Subject,
                };
            }
        
            return new SecurityConfiguration {
                AutoAcceptUntrustedCertificates = true,
                ApplicationCertificate = certId
            };
        }
        
        private void CertificateValidatorOnCertificateValidation(CertificateValidator sender,
            CertificateValidationEventArgs e) {
            // Untrusted servers are accepted, as AutoAcceptUntrustedCertificates says; an expired,
            // revoked or otherwise invalid certificate is refused.
            e.Accept = e.Error.StatusCode == StatusCodes.BadCertificateUntrusted;
        }

        /// <summary>
        /// Session is set to null after closing, so further Disconnect or Dispose calls do nothing.
        /// </summary>
        public void Disconnect() {
            if (Session != null) {
                Session.Close();
                Session = null;
            }
        }

        public void Dispose() {
            Disconnect();
        }

        /// <summary>
        /// Reads the variable's current value and returns its built-in type. A non-variable node, a
        /// status other than Good, a value without type info or a ServiceResultException all give
        /// BuiltInType.Null. Only ServiceResultException is caught and recorded; other exceptions
        /// propagate.
        /// </summary>
        public BuiltInType TryBrowseValueType(Node variablenode) {
            try {
                if (variablenode is VariableNode variable) {
                    // GetNodeId attaches the namespace URI, and ToNodeId resolves it back to an
                    // index in this session's namespace table.
                    NodeId nodeId = ExpandedNodeId.ToNodeId(GetNodeId(variablenode), Session.NamespaceUris);
                    var value = Session.ReadValue(nodeId);
                    if (value.StatusCode == StatusCodes.Good) {
                        if (value.WrappedValue.TypeInfo != null) {
                            return value.WrappedValue.TypeInfo.BuiltInType;
                        }
                    }
                }
            }
            catch (ServiceResultException e) {
                _expectionsWhileBrowsing.Add(FormatExpection(e, variablenode.NodeId));
            }

            return BuiltInType.Null;
        }

        /// <summary>
        /// Both overloads produce the same text, for example "Context(ns=2;s=Motor), " followed by
        /// the exception's string form.
        /// </summary>
        private string FormatExpection(Exception e, NodeId context) {
            return string.Format("Context({0}), {1}", context, e);
        }

        private string FormatExpection(Exception e, ExpandedNodeId context) {
            return string.Format("Context({0}), {1}", context, e);
        }

        /// <summary>
        /// Reads the variable's data type node and looks for an EnumStrings or EnumValues property
        /// under it. Any failure is recorded, and an empty result is returned.
        /// </summary>
        public IEnumerable<EnumValue> TryBrowseEnumerationValues(Node variablenode, IProgressCallback abortSource) {
            try {
                if (variablenode is VariableNode variable) {
                    var typenode = Session.ReadNode(variable.DataType);
                    var enumeration = BrowseAll(typenode.NodeId, ReferenceTypeIds.HasProperty)
                        .FirstOrDefault(x => x.BrowseName == (QualifiedName)"EnumStrings" || x.BrowseName == (QualifiedName)"EnumValues");
                    if (enumeration == null) {
                        return Enumerable.Empty<EnumValue>();
                    }

                    // EnumStrings gives implicit values counted from 0 in array order, for example
                    // ["Off", "On"] becomes (0, Off) and (1, On). EnumValues carries an explicit
                    // value and display name in each EnumValueType.
                    if (enumeration.BrowseName == (QualifiedName)"EnumStrings") {
                        LocalizedText[] enmerators = (LocalizedText[]) Session.ReadValue(ExpandedNodeId.ToNodeId(enumeration.NodeId, Session.NamespaceUris)).Value;
                        long cnt = 0;

                        return enmerators.Select(x => new EnumValue(cnt++, x.Text));
                    }
                    else {
                        // (string)enumeration.BrowseName == "EnumValues"
                        ExtensionObject[] enmerators = (ExtensionObject[]) Session.ReadValue(ExpandedNodeId.ToNodeId(enumeration.NodeId, Session.NamespaceUris)).WrappedValue.Value;
                        var enumValues = enmerators.Select(eo => (EnumValueType)eo.Body);
                        return enumValues.Select(evt => new EnumValue(evt.Value, evt.DisplayName.Text)).ToArray();
                    }
                }
            }
            catch (Exception e) {
                _expectionsWhileBrowsing.Add(FormatExpection(e, variablenode.NodeId));
            }

            return Array.Empty<EnumValue>();
        }

        /// <summary>
        /// The first call uses Browse: forward, the given reference type including its subtypes,
        /// and 0 for no client-side limit. Later pages use BrowseNext with the returned
        /// continuation point. The loop ends when a page is null, no continuation point comes back,
        /// or abortSource reports Aborting. On an exception the failure is recorded and the
        /// references gathered so far are returned.
        /// </summary>
        private List<ReferenceDescription> BrowseAll(NodeId nodeId, NodeId referenceId, IProgressCallback? abortSource = default) {
            var references = new List<ReferenceDescription>();
            try {
                byte[] continuationPoint = null;
                do {
                    ReferenceDescriptionCollection? refs = null;

                    if (continuationPoint == null) {
                        Session.Browse(null, null, nodeId, 0, BrowseDirection.Forward, referenceId, true, 0,
                            out continuationPoint, out refs);
                    }
                    else {
                        // Passing false asks for the next page and does not release the point.
                        Session.BrowseNext(null, false, continuationPoint, out continuationPoint, out refs);
                    }

                    if (refs != null) {
                        references.AddRange(refs);
                    }
                    else {
                        return references;
                    }

                    if (continuationPoint == null) {
                        return references;
                    }
                } while (abortSource == null || !abortSource.Aborting);

                // Aborted while the server still holds the rest: release its continuation point.
                Session.BrowseNext(null, true, continuationPoint, out _, out _);
            }
            catch (Exception e) {
                _expectionsWhileBrowsing.Add(FormatExpection(e, nodeId));
            }

            return references;
        }

        /// <summary>
        /// Browses all hierarchical references, keeps those whose type is a containment type, and
        /// reads each target node. A node that cannot be read is recorded and skipped. Abort is
        /// checked after each read, so an abort returns the nodes read so far.
        /// </summary>
        public IEnumerable<Node> GetComponents(Node node, IProgressCallback abortSource) {
            var references = BrowseAll(node.NodeId, ReferenceTypeIds.HierarchicalReferences, abortSource);

            var containmentReferences = references
                .Where(r => HasComponentsReferences.Contains(r.ReferenceTypeId)).ToArray();

            var componentNodes = new List<Node>();
            foreach (var reference in containmentReferences) {
                try {
                    var child = Session.ReadNode(ExpandedNodeId.ToNodeId(reference.NodeId, Session.NamespaceUris));
                    componentNodes.Add(child);
                }
                catch (Exception e) {
                    _expectionsWhileBrowsing.Add(FormatExpection(e, reference.NodeId));
                }

                if (abortSource.Aborting) {
                    break;
                }
            }

            return componentNodes;
        }

        /// <summary>
        /// Breadth-first walk over HasSubtype. The loop reads types.Count on every pass, so
        /// subtypes added during the walk are browsed in turn. Example: the three roots are visited
        /// first, then every subtype found under them, and so on. Duplicates are not removed.
        /// </summary>
        private NodeId[] GetAllSubTypes(params NodeId[] roots) {
            var types = new List<NodeId>(roots);
            for (int i = 0; i < types.Count; i++) {
                foreach (var item in BrowseAll(types[i], ReferenceTypeIds.HasSubtype)) {
                    types.Add(ExpandedNodeId.ToNodeId(item.NodeId, Session.NamespaceUris));
                }
            }

            return types.ToArray();
        }

        /// <summary>
        /// An inverse HasSubtype browse yields the supertype, and the first result is taken. A type
        /// with no supertype, such as the root of the hierarchy, gives null, which ends the walk in
        /// GetDataTypes.
        /// </summary>
        private NodeId? GetBaseType(NodeId nodeId) {
            Session.Browse(null, null, nodeId, 0, BrowseDirection.Inverse, ReferenceTypeIds.HasSubtype, true, 0,
                out var _, out ReferenceDescriptionCollection? refs);
            var reference = refs.FirstOrDefault();
            if (reference != null) {
                return ExpandedNodeId.ToNodeId(reference.NodeId, Session.NamespaceUris);
            }

            return null;
        }

        /// <summary>
        /// Reads the Objects folder from the server on every access, without caching it.
        /// </summary>
        public Node Root {
            get {
                return Session.ReadNode(ObjectIds.ObjectsFolder);
            }
        }

        /// <summary>
        /// Maps the CurrentRead and CurrentWrite bits, so an AccessLevel of 3 gives Read|Write and
        /// 1 gives Read. Nodes that are not variables report both.
        /// </summary>
        public BrowseAccess GetAccessLevel(Node node) {
            if (node is VariableNode varNode) {
                var access = BrowseAccess.None;
                if ((varNode.AccessLevel & AccessLevels.CurrentRead) != 0) {
                    access |= BrowseAccess.Read;
                }

                if ((varNode.AccessLevel & AccessLevels.CurrentWrite) != 0) {
                    access |= BrowseAccess.Write;
                }
                return access;
            }

            return BrowseAccess.Read | BrowseAccess.Write;
        }

        public string GetBaseName(Node node) {
            return node.DisplayName.Text;
        }

        /// <summary>
        /// Pairs the node id with its namespace URI, so the id does not depend on this session's
        /// namespace index.
        /// </summary>
        public ExpandedNodeId GetNodeId(Node node) {
            string uri = Session.NamespaceUris.GetString(node.NodeId.NamespaceIndex);
            return new ExpandedNodeId(node.NodeId, uri);
        }
        /// <summary>
        /// The type name is the display name of the variable's DataType node. dataType is lazy: its
        /// base-type browses run when the caller enumerates it, after this method has returned.
        /// Read failures with an expected status give "__MissingType__" and no types, while any
        /// other ServiceResultException is rethrown.
        /// </summary>
        public bool IsVariable(Node node, out int valueRank, out IEnumerable<uint> dimensions,
            out IEnumerable<NodeId> dataType, out string typeName) {
            if (node is VariableNode varNode) {
                valueRank = varNode.ValueRank;
                dimensions = varNode.ArrayDimensions;
                try {
                    typeName = Session.ReadNode(ExpandedNodeId.ToNodeId(varNode.DataType, Session.NamespaceUris))
                        .DisplayName
                        .Text;
                    dataType = GetDataTypes(varNode);
                }
                catch (ServiceResultException ex) {
                    if (IsExpectedBadResultForReadNode(ex.StatusCode)) {
                        typeName = "__MissingType__";
                        dataType = Enumerable.Empty<NodeId>();
                    }
                    else {
                        throw;
                    }
                }

                return true;
            }

            valueRank = default;
            dimensions = default;
            dataType = default;
            typeName = default;
            return false;
        }

        /// <summary>
        /// Status codes that mark the type node as unavailable, not as a browsing failure;
        /// IsVariable uses this to return "__MissingType__" instead of throwing.
        /// </summary>
        private bool IsExpectedBadResultForReadNode(uint statusCode) {
            switch (statusCode) {
                case StatusCodes.BadUserAccessDenied:
                case StatusCodes.BadNodeIdInvalid:
                case StatusCodes.BadNodeIdUnknown:
                case StatusCodes.BadAttributeIdInvalid:
                case StatusCodes.BadIndexRangeInvalid:
                case StatusCodes.BadIndexRangeNoData:
                case StatusCodes.BadDataEncodingInvalid:
                case StatusCodes.BadDataEncodingUnsupported:
                case StatusCodes.BadNotReadable:
                case StatusCodes.BadNotSupported:
                case StatusCodes.BadNotImplemented:
                case 0x80E60000:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Yields the variable's own DataType first, then each supertype until GetBaseType returns
        /// null, for example Int32, Integer, Number, BaseDataType.
        /// </summary>
        private IEnumerable<NodeId> GetDataTypes(VariableNode varNode) {
            var typeId = varNode.DataType;
            yield return typeId;
            while ((typeId = GetBaseType_Memoized(typeId)) != null) {
                yield return typeId;
            }
        }

        /// <summary>
        /// For objects, the name given is the object node's own display name, not the name of its
        /// type definition.
        /// </summary>
        public bool IsObject(Node node, out string typeName) {
            if (node is ObjectNode objectNode) {
                typeName = node.DisplayName.Text;
                return true;
            }

            typeName = default;
            return false;
        }

        /// <summary>
        /// Flags the sessions diagnostics summary object and any variable whose data type is
        /// SubscriptionDiagnosticsDataType.
        /// </summary>
        public bool IsVolatileNode(Node node) {
            var id = node.NodeId;
            if (ObjectIds.Server_ServerDiagnostics_SessionsDiagnosticsSummary.Equals(id)) {
                return true;
            }

            if (node is VariableNode variable) {
                if (DataTypeIds.SubscriptionDiagnosticsDataType.Equals(variable.DataType)) {
                    return true;
                }
            }

            return false;
        }
    }
}
