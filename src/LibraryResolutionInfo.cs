/*
 * Immutable description of a library that a placeholder resolves to, formatted into its display
 * name.
 */
using System;

namespace ELREVIA.OpcUaClientEditor
{
    internal struct LibraryResolutionInfo
    {
        internal readonly string LibName;
        internal readonly string Version;
        internal readonly string Company;
        internal readonly string DefaultNamespace;

        internal LibraryResolutionInfo(string libName, Version version, string company, string defaultNamespace)
        {
            LibName = libName;
            Version = version.ToString();
            Company = company;
            DefaultNamespace = defaultNamespace;
        }

        internal string ToDisplayName()
        {
            return LibName + ", " + Version + " (" + Company + ")";
        }
    }
}
