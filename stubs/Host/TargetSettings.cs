// Stand-in for the host's target settings (ELREVIA development environment): each application's device
// settings, set by whoever plays the host, and registered settings that read a boolean from them.
using System;
using System.Collections.Generic;
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.Core.TargetSettings
{
    public interface ITargetSettingsUser
    {
    }

    public interface ITargetSettings
    {
        string GetValue(string settingName);
    }

    public interface IRegisteredTargetSetting
    {
        bool GetBoolValue(ITargetSettings targetSettings);
    }

    public interface ITargetSettingsProvider
    {
        IRegisteredTargetSetting GetSetting(string settingName);
    }

    public interface ITargetSettingsManager
    {
        ITargetSettings GetTargetSettingsOfApplication(int projectHandle, Guid applicationGuid);
    }

    /// <summary>
    /// The settings of one device, by setting name.
    /// </summary>
    public sealed class DeviceTargetSettings : ITargetSettings
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public string GetValue(string settingName) => Values.TryGetValue(settingName, out var value) ? value : null;
    }

    [TypeGuid("{0EE641EC-27DD-4EDA-83D9-9AA6C3EEE961}")]
    public sealed class TargetSettingsManager : ITargetSettingsManager, ITargetSettingsProvider
    {
        private static readonly Dictionary<(int, Guid), ITargetSettings> s_applicationDevices = new Dictionary<(int, Guid), ITargetSettings>();

        /// <summary>
        /// Called by the host's stand-in: the device settings of an application in a project.
        /// </summary>
        public static void SetDeviceOfApplication(int projectHandle, Guid applicationGuid, ITargetSettings deviceSettings)
        {
            s_applicationDevices[(projectHandle, applicationGuid)] = deviceSettings;
        }

        public ITargetSettings GetTargetSettingsOfApplication(int projectHandle, Guid applicationGuid) =>
            s_applicationDevices.TryGetValue((projectHandle, applicationGuid), out var settings) ? settings : null;

        public IRegisteredTargetSetting GetSetting(string settingName) => new RegisteredTargetSetting(settingName);

        private sealed class RegisteredTargetSetting : IRegisteredTargetSetting
        {
            private readonly string _name;

            public RegisteredTargetSetting(string name) => _name = name;

            public bool GetBoolValue(ITargetSettings targetSettings) =>
                bool.TryParse(targetSettings.GetValue(_name), out var value) && value;
        }
    }
}
