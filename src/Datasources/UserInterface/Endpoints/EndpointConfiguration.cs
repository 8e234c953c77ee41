namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints
{
    /// <summary>
    /// The endpoint chosen in the endpoints dialog; filled by Apply, empty until then.
    /// </summary>
    public sealed class EndpointConfiguration
    {
        public MessageSecurityMode MessageSecurityMode { get; internal set; }

        public SecurityPolicy SecurityPolicy { get; internal set; }

        public IUserAuthentification UserAuthentification { get; internal set; }
    }
}
