// Plays the host's part (the ELREVIA development environment) for the plug-in: it sets up the stand-ins,
// creates the plug-in's own classes and prints what the host would show. One command a job; see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using _3S.ElreVia.Core.TargetSettings;
using _3S.ElreVia.DataSourcesObject.Provider;
using _3S.ElreVia.LibManObject;
using ELREVIA.OpcUaClientEditor;
using ELREVIA.OpcUaClientEditor.Datasources;
using ELREVIA.OpcUaClientEditor.Infrastructure;
using ELREVIA.OpcUaInformationModelRepository;
using Opc.Ua.Server;

namespace ELREVIA.OpcUaClientEditor.Example
{
    /// <summary>
    /// Runs one command, chosen by the first argument, against the plug-in's classes and prints
    /// what they report. The return value is the exit code: 0 when a command finished, 1 when it
    /// threw, and 2 for a command that is not recognised or has the wrong number of arguments.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Browse and Edit pass the same string both to the server built from the file and to
        /// settings.ServerURI, so the two must stay identical.
        /// </summary>
        private const string ServerUrl = "opc.tcp://localhost:4840/example";

        /// <summary>
        /// Edit shows a Windows Forms window, which needs the main thread in a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                // With no arguments FirstOrDefault gives null, which matches no case. When a guard
                // on the argument count fails, the switch also falls through to the usage text.
                // For example, "supported" alone returns 2.
                switch (args.FirstOrDefault())
                {
                    case "supported" when args.Length == 2:
                        // bool.Parse accepts only "true" or "false", in any case. Any other word
                        // throws, which is caught below and returns 1.
                        return Supported(bool.Parse(args[1]));
                    case "errors" when args.Length > 1:
                        return Errors(args.Skip(1));
                    case "libraries":
                        return Libraries();
                    case "browse" when args.Length > 1:
                        // Everything after the file name is passed on as the option list.
                        return Browse(args[1], args.Skip(2).ToArray());
                    case "offline" when args.Length == 2:
                        return Offline(args[1]);
                    case "edit":
                        // With no second argument the file is null, and Edit then runs with no
                        // server.
                        return Edit(args.ElementAtOrDefault(1));
                }
            }
            catch (Exception e)
            {
                // The exception's ToString includes the stack trace, and returning here skips the
                // usage text.
                Console.WriteLine("Failed: " + e);
                return 1;
            }

            Console.WriteLine("usage: supported true|false | errors CODE... | libraries | browse FILE [--user NAME PASSWORD]"
                              + " [--security MODE POLICY THUMBPRINT] | offline FILE | edit [FILE]");
            return 2;
        }

        private static int Supported(bool deviceSupportsClient)
        {
            var applicationGuid = Guid.NewGuid();
            var device = new DeviceTargetSettings();
            // bool.ToString writes "True" or "False", the text stored in the device's target
            // setting.
            device.Values["runtime_features\\opcua_client_supported"] = deviceSupportsClient.ToString();
            // The pair (1, applicationGuid) must match the one passed to IsSupported below, so the
            // factory looks up this device.
            TargetSettingsManager.SetDeviceOfApplication(1, applicationGuid, device);

            var factory = new DatasourcesProviderFactory();
            Console.WriteLine($"IsSupported: {factory.IsSupported(1, applicationGuid)}");
            Console.WriteLine($"Name: {factory.Name}, ordinal {factory.Ordinal}, icon {factory.SmallIcon.Size}");
            Console.WriteLine($"Create: {factory.Create().GetType().Name}");
            Console.WriteLine($"Accepts ProviderSettings: {factory.AcceptsProviderSettings(new ProviderSettings())}");
            return 0;
        }

        private static int Errors(IEnumerable<string> codes)
        {
            var provider = new DatasourcesProvider();
            foreach (var code in codes)
            {
                // NumberStyles.HexNumber does not accept a "0x" prefix, so the prefix is cut off
                // first. "0x80000000" parses as 2147483648, and a value above uint.MaxValue
                // throws, which stops the remaining codes.
                var value = code.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    ? uint.Parse(code.Substring(2), NumberStyles.HexNumber)
                    : uint.Parse(code);
                var known = provider.GetErrorInformation(value, out var text);
                Console.WriteLine($"{code}: {known} {text}");
            }

            return 0;
        }

        private static int Libraries()
        {
            foreach (var library in new RequiredLibraryConsumer().RequiredLibraries)
            {
                // Only interface and placeholder libraries are printed; the switch skips any other
                // kind.
                switch (library)
                {
                    case IRequiredInterfaceLibrary interfaceLibrary:
                        Console.WriteLine($"Required interface library: {interfaceLibrary.DisplayName}");
                        break;
                    case IRequiredPlaceholderLibrary placeholder:
                        Console.WriteLine($"Required placeholder: {placeholder.Placeholder} -> {placeholder.DefaultResolution}");
                        break;
                }
            }

            // A foreach with an explicit element type casts each item, so an item that is not a
            // PlaceholderLibraryInfo throws InvalidCastException.
            foreach (PlaceholderLibraryInfo info in new DatasourcesProvider().NecessaryLibraryInfos)
            {
                Console.WriteLine($"Necessary library: {info.DisplayName}, placeholder {info.Placeholder} -> {info.DefaultResolution}");
            }

            var resolution = new IecVarAccessSecondLevelResolution();
            // Tries one placeholder name that the plug-in serves and one it does not; a null
            // result prints as "(none)".
            foreach (var name in new[] { "DatasourceOpcUaServer", "Unknown" })
            {
                var library = resolution.ResolvePlaceholder(null, Guid.Empty, name, null, out var defaultNamespace, out var info);
                Console.WriteLine($"Resolve {name}: {library ?? "(none)"}, namespace {defaultNamespace ?? "(none)"}, {info ?? "(no info)"}");
            }

            return 0;
        }

        private static int Browse(string file, string[] options)
        {
            // The using declaration disposes the server when Browse returns, after KeepInProject
            // has run.
            using var server = new StandInServer(ServerUrl, file);
            var provider = new DatasourcesProvider();
            var settings = (ProviderSettings)provider.CreateSettings();
            settings.ServerURI = ServerUrl;
            var credentials = new Credentials();
            // Each option consumes its values with ++i, so an option missing a value throws
            // IndexOutOfRangeException and the command returns 1. Unknown options are skipped.
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i] == "--user")
                {
                    credentials.Username = options[++i];
                    credentials.Password = options[++i];
                    // The server learns the user name and password. The settings keep only the
                    // name, and the password reaches the provider through the Credentials object
                    // when it asks.
                    server.Users[credentials.Username] = credentials.Password;
                    settings.UserAuthentification = new UserAuthentificationNameAndRuntimePassword(credentials.Username);
                }
                else if (options[i] == "--security")
                {
                    var mode = options[++i];
                    var policy = options[++i];
                    // The mode and the policy must match the ToString text of exactly one entry
                    // each; no match, or several, makes Single throw.
                    settings.MessageSecurityMode = MessageSecurityMode.All.Single(m => m.ToString() == mode);
                    settings.SecurityPolicy = SecurityPolicy.All.Single(p => p.ToString() == policy);
                    settings.ClientCertificateThumbprint = options[++i];
                }
            }

            // Returns null when the browse was cancelled. Without --user, Credentials cancels any
            // request for a login.
            var result = provider.Browse(settings, credentials, 0, Guid.Empty);
            if (result == null)
            {
                Console.WriteLine("Cancelled.");
                return 0;
            }

            Print(result);
            // Browse must have left exactly one entry in AdditionalBrowseInfo, or Single throws.
            KeepInProject(provider);
            return 0;
        }

        private static int Offline(string file)
        {
            var provider = new DatasourcesProvider();
            var settings = (ProviderSettings)provider.CreateSettings();
            settings.UseOnlineAddressSpace = false;
            // No server is started here: the browse reads the model that Install registered,
            // through the identification it returned.
            settings.OfflineModelIdentification = InformationModelRepository.Install(file);
            Print(provider.Browse(settings, new Credentials(), 0, Guid.Empty));
            return 0;
        }

        private static int Edit(string file)
        {
            // A using declaration accepts null, so without a file there is simply nothing to
            // dispose.
            using var server = file == null ? null : new StandInServer(ServerUrl, file);
            if (file != null)
            {
                InformationModelRepository.Install(file);
            }

            var provider = new DatasourcesProvider();
            var settings = (ProviderSettings)provider.CreateSettings();
            settings.ServerURI = ServerUrl;
            var control = provider.CreateSettingsControl();
            // The control edits this same settings object, so the printout after the window closes
            // shows the user's changes.
            control.Settings = settings;
            using (var form = new Form { Text = "Datasource OpcUa Client settings", AutoSize = true })
            {
                form.Controls.Add(control.Control);
                // Blocks until the user closes the window.
                Application.Run(form);
            }

            Console.WriteLine($"ServerURI: {settings.ServerURI}");
            // A null UserName is printed as anonymous access.
            Console.WriteLine($"UserAuthentification: {(settings.UserAuthentification.UserName == null ? "anonymous" : "user " + settings.UserAuthentification.UserName)}");
            Console.WriteLine($"MessageSecurityMode: {settings.MessageSecurityMode}, SecurityPolicy: {settings.SecurityPolicy}");
            Console.WriteLine($"ClientCertificateThumbprint: {settings.ClientCertificateThumbprint}, ApplicationUri: {settings.ApplicationUri}");
            Console.WriteLine($"UseDynamicConfiguration: {settings.UseDynamicConfiguration}, DynamicConfigVariable: {settings.DynamicConfigVariable}");
            // The null-conditional operator prints an empty name when no offline model is chosen.
            Console.WriteLine($"UseOnlineAddressSpace: {settings.UseOnlineAddressSpace}, OfflineModelIdentification: {settings.OfflineModelIdentification?.DisplayName}");
            return 0;
        }

        private static void Print(IDataModelInformation result)
        {
            // The result must also implement IVariablesAndDataTypes, or the cast throws.
            var variablesAndTypes = (IVariablesAndDataTypes)result;
            Console.WriteLine("Variables:");
            foreach (var variable in variablesAndTypes.ToplevelVariables)
            {
                PrintVariable(variable, "  ");
            }

            Console.WriteLine("Data types:");
            foreach (var type in variablesAndTypes.DataTypes)
            {
                switch (type)
                {
                    case IStructuredType structure:
                        // Each member prints as "Name : TypeName", with the members separated by
                        // commas.
                        Console.WriteLine($"  STRUCT {structure.Name}: {string.Join(", ", structure.Members.Select(m => m.Name + " : " + m.Type.Name))}");
                        break;
                    case IEnumerationType enumeration:
                        Console.WriteLine($"  ENUM {enumeration.Name}: {string.Join(", ", enumeration.Enumerations.Select(v => v.Name + " = " + v.Value))}");
                        break;
                    default:
                        Console.WriteLine($"  {type.Name}");
                        break;
                }
            }

            Console.WriteLine("Messages:");
            foreach (var message in result.Messages)
            {
                Console.WriteLine($"  {message.Severity}: {message.Text}");
            }
        }

        private static void PrintVariable(IVariable variable, string indent)
        {
            // Each nested structure member prints two spaces deeper. A structure variable at "  "
            // lists its members at "    ", while arrays are not expanded.
            Console.WriteLine($"{indent}{variable.Name} : {variable.Type.Name} ({variable.MaximalAccess})");
            if (variable.Type is IStructuredType structure)
            {
                foreach (var member in structure.Members)
                {
                    PrintVariable(member, indent + "  ");
                }
            }
        }

        /// <summary>
        /// Keeps the browse result as the host does with the project archive, and reads it back.
        /// </summary>
        private static void KeepInProject(DatasourcesProvider provider)
        {
            var browsed = (OpcUaInstanceInformation)provider.AdditionalBrowseInfo.Single();
            // Reads the "Roots2" value that the host would write into the project archive.
            var stored = browsed.GetSerializableValue("Roots2");
            var restored = new OpcUaInstanceInformation();
            // A fresh, empty record, as the host would create one before filling it from the
            // archive; the stored roots are then copied into it.
            var created = (Serialization4100.InstanceInformation)restored.CreateSerializableValue("Roots2", null, null);
            created.Roots.AddRange(((Serialization4100.InstanceInformation)stored).Roots);
            restored.SetSerializableValue("Roots2", created);
            // SequenceEqual compares the root instances pairwise with their own Equals.
            Console.WriteLine($"Kept in project: {restored.RootInstances.Length} root nodes, equal to the browsed ones: "
                              + browsed.RootInstances.SequenceEqual(restored.RootInstances));
        }

        /// <summary>
        /// Answers the credential requests as the user would in the host's dialog.
        /// </summary>
        private sealed class Credentials : IProviderCredentialsProvider2, IProviderCredentialsUserPassword
        {
            public string Username { get; set; }
            public string Password { get; set; }

            public IProviderCredentialsUserPassword GetUsernameAndPassword(string stMessage, ref bool bCancel) =>
                GetUsernameAndPassword(stMessage, null, null, ref bCancel);

            public IProviderCredentialsUserPassword GetUsernameAndPassword(string stMessage, string stUsername, string stHint, ref bool bCancel)
            {
                Console.WriteLine($"Credentials asked for user {stUsername}");
                // Without a configured user the request is cancelled rather than answered with an
                // empty login. Otherwise the object returns itself, so its Username and Password
                // are the answer.
                bCancel = Username == null;
                return this;
            }
        }
    }
}
