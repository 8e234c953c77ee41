/*
 * Represents the OPC UA message security mode as a storable object with a numeric Id. Three shared
 * instances stand for None, Sign and SignAndEncrypt, and FromOpcUa converts the library enum to
 * them. Equality compares only Id, so an object whose Id was set later matches the shared instance
 * with the same Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Objects;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    [TypeGuid("{B93C57EA-8A76-4BE9-B24D-3D8EE56DF5BC}"), StorageVersion("4.0.0.0")]
    public sealed class MessageSecurityMode : GenericObject2, IEquatable<MessageSecurityMode>
    {
        /// <summary>
        /// Leaves Id at 0 until it is set, and such an object equals none of the shared instances.
        /// </summary>
        public MessageSecurityMode()
        {
        }

        private MessageSecurityMode(int id)
        {
            Id = id;
        }

        [StorageVersion("4.0.0.0"), DefaultSerialization("Id"), DefaultDuplication(DuplicationMethod.Copy)]
        public int Id { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as MessageSecurityMode);
        }

        public bool Equals(MessageSecurityMode other)
        {
            return null != other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public static MessageSecurityMode FromOpcUa(Opc.Ua.MessageSecurityMode mode)
        {
            switch (mode)
            {
                case Opc.Ua.MessageSecurityMode.None:
                    return None;
                case Opc.Ua.MessageSecurityMode.Sign:
                    return Sign;
                case Opc.Ua.MessageSecurityMode.SignAndEncrypt:
                    return SignAndEncrypt;
                default:
                    // Any other enum value throws ArgumentException naming it.
                    throw new ArgumentException($"Unknown message security mode: {mode}");
            }
        }

        /// <summary>
        /// Sign and SignAndEncrypt both need a client certificate and a security policy; only None
        /// needs neither.
        /// </summary>
        public bool RequiresClientCertificate => !this.Equals(None);
        public bool RequiresPolicy => !this.Equals(None);
        /// <summary>
        /// Picks the last policy in SecurityPolicy.All that accepts this mode, or null when none
        /// does.
        /// </summary>
        public SecurityPolicy DefaultPolicy => SecurityPolicy.All.LastOrDefault(x => x.CanBeUsedForSecurityMode(this));

        public static MessageSecurityMode None { get; } = new MessageSecurityMode(1);

        public static MessageSecurityMode Sign { get; } = new MessageSecurityMode(2);

        public static MessageSecurityMode SignAndEncrypt { get; } = new MessageSecurityMode(3);

        public static IEnumerable<MessageSecurityMode> All { get; } = new List<MessageSecurityMode>
        {
            None,
            Sign,
            SignAndEncrypt,
        }.AsReadOnly();

        public override String ToString()
        {
            String resource = "MessageSecurityMode_" + Id.ToString();
            // Looks up a resource keyed by Id, e.g. 'MessageSecurityMode_2' for Sign, and falls
            // back to the key itself when the resource is missing.
            return APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), resource) ?? resource;
        }
    }
}
