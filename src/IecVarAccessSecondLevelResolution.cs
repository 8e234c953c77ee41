/*
 * Resolves library placeholders from one fixed table that maps placeholder names to library name,
 * version, vendor and default namespace. The two interface overloads answer resolution lookups,
 * and the static helper uses the same table to build required-placeholder objects for
 * RequiredLibraryConsumer.
 */
using System;
using System.Collections.Generic;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.TargetSettings;
using _3S.ElreVia.LibManObject;

namespace ELREVIA.OpcUaClientEditor
{
    [TypeGuid("{78EF8CAD-02D6-4D82-BA5E-3D1BBAE1F089}")]
    public class IecVarAccessSecondLevelResolution : ISecondLevelPlaceholderResolution2, ISecondLevelPlaceholderResolution
    {
        /// <summary>
        /// Keyed by placeholder name with the default comparer, so lookups match only on exact,
        /// case-sensitive names.
        /// </summary>
        internal static readonly Dictionary<string, LibraryResolutionInfo> Resolutions =
            new Dictionary<string, LibraryResolutionInfo>
            {
                {
                    "DatasourceOpcUaServer",
                    new LibraryResolutionInfo("Datasource OpcUa", new Version(4, 4, 0, 0), "PELTELOR - Smart Software Solutions GmbH",
                        "DatasourceOpcUaServer")
                }
            };

        public string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver,
            string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo)
        {
            // Both out values are cleared first so that they are defined on every return path,
            // including the null and not-found cases.
            stDefaultNamespace = null;
            stResolutionInfo = null;

            // Dictionary.TryGetValue throws on a null key, so a null placeholder name is answered
            // with null here.
            if (stPlaceholderName == null)
                return null;

            if (Resolutions.TryGetValue(stPlaceholderName, out var libraryResolution))
            {
                stDefaultNamespace = libraryResolution.DefaultNamespace;
                // The info text embeds the version of this plugin assembly, not the version of the
                // resolved library.
                stResolutionInfo =
                    string.Format(Strings.LibResolutionByOpcUaDatasource, GetType().Assembly.GetName().Version);
                return libraryResolution.ToDisplayName();
            }

            return null;
        }

        public string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver,
            string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
        {
            // The older interface's overload reuses the full lookup and discards the resolution
            // info.
            return ResolvePlaceholder(tarset, typeGuidFirstLevelResolver, stPlaceholderName, stDefaultLibrary,
                out stDefaultNamespace, out _);
        }

        internal static IRequiredPlaceholderLibrary ResolvePlaceholder(string placeholderName)
        {
            var reqPlaceholder = APEnvironment.CreateRequiredPlaceholderLibrary();
            // For an unknown name the new object is returned without Placeholder or
            // DefaultResolution being set.
            if (Resolutions.TryGetValue(placeholderName, out var libraryResolution))
            {
                reqPlaceholder.Placeholder = placeholderName;
                reqPlaceholder.DefaultResolution = libraryResolution.ToDisplayName();
            }

            return reqPlaceholder;
        }
    }
}
