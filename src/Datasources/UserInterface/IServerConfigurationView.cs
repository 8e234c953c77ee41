/*
 * Settings view for a server connection: the Set methods show current values, the Enable methods
 * limit the offered choices and name a default, and the Error methods report a message against a
 * single field. It covers authentication, the dynamic configuration source, the address space
 * layout source, message security mode, security policy, client certificate and endpoint URI.
 */
using System;
using ELREVIA.OpcUaInformationModelRepository;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface
{
    public interface IServerConfigurationView
    {
        void SetAuthentification(bool useAnonymousAccess, string userName);
        void SetDynamicConfigSource(bool useDynamicConfiguration, string dynamicConfigVariable);
        void SetLayoutSource(bool useOnlineAddressSpace, IOpcUaInformationModelIdentification informationModelIdentification);
        void RefreshInformationModelList(IOpcUaInformationModelIdentification[] options, IOpcUaInformationModelIdentification defaultSelected);
        void EnableMessageSecurityMode(MessageSecurityMode[] possibleModes, MessageSecurityMode defaultMode);
        void SetMessageSecurityMode(MessageSecurityMode messageSecurityMode);
        void EnableSecurityPolicy(bool enabled, SecurityPolicy[] possiblePolicies, SecurityPolicy defaultPolicy);
        void SetSecurityPolicy(SecurityPolicy securityPolicy);
        void EnableClientCertificate(bool enabled, string[] possibleCertificates, string defaultCertificate);
        void SetClientCertificate(string stCertificateDisplayName);
        void SetEndpointUri(string serverURI);
        void EnableCommunicationSettings(bool enabled);
        void ErrorDynamicConfigSource(string message);
        void ErrorUsername(string message);
        void ErrorServerUri(string message);
        void ErrorClientCertificate(string message);
        /// <summary>
        /// Marks a span of the dynamic configuration variable text by its starting offset and
        /// length.
        /// </summary>
        void SelectDynamicConfigSource(Int16 positionOffset, int length);
    }
}
