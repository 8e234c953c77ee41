using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.TargetSettings;

namespace ELREVIA.OpcUaClientEditor
{
    /// <summary>
    /// Contains the local target settings, that we declare and provide (this should not be used to check target settings values of the currently active device)
    /// </summary>
    [TypeGuid("{4A72BDC6-01E9-484C-A030-802183F6D81C}")]
    public class LocalTargetSettings : ITargetSettingsUser
    {
        /// <summary>
        /// Looked up again on every access, so the result follows whatever the host's target
        /// settings provider returns at that moment.
        /// </summary>
        public static IRegisteredTargetSetting OpcUaClientSupported =>
            APEnvironment.TargetSettingsProvider.GetSetting("runtime_features\\opcua_client_supported");
    }
}
