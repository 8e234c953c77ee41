using System;

namespace ELREVIA.OpcUaClientEditor.Infrastructure
{
    /// <summary>
    /// Reads the target settings of the device that an application belongs to.
    /// </summary>
    internal sealed class TargetSettingsAccessService
    {
        public static TargetSettingsAccessService Instance { get; } = new TargetSettingsAccessService();

        private TargetSettingsAccessService()
        {
        }

        /// <summary>
        /// False when the application has no device settings.
        /// </summary>
        public bool IsOpcUaClientSupportedByDevice(int projectHandle, Guid applicationGuid)
        {
            var targetSettings = APEnvironment.TargetSettingsMgr.GetTargetSettingsOfApplication(projectHandle, applicationGuid);
            return targetSettings != null && LocalTargetSettings.OpcUaClientSupported.GetBoolValue(targetSettings);
        }
    }
}
