// Stand-in for the host's IEC identifier creator (ELREVIA development environment): turns a name into a
// valid IEC identifier that is unique within one creator.
using System.Collections.Generic;
using System.Text;
using _3S.ElreVia.Core.Components;

namespace ELREVIA.OpcUaDataModel.Domain.IecTypeMapping
{
    public interface IIecIdentifierCreator
    {
        string EscapedUniqueIdentifier(string name);
    }

    [TypeGuid("{57CD636A-464F-4FDE-BD57-5928ECA799A0}")]
    public sealed class IecIdentifierCreator : IIecIdentifierCreator
    {
        private readonly HashSet<string> _used = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Letters and digits are kept, every other run of characters becomes one '_', a leading digit
        /// gets a '_' before it, and a name already handed out gets the suffix "_1", "_2", ….
        /// </summary>
        public string EscapedUniqueIdentifier(string name)
        {
            var builder = new StringBuilder();
            foreach (var c in name ?? "")
            {
                var valid = c < 128 && char.IsLetterOrDigit(c);
                if (valid)
                {
                    builder.Append(c);
                }
                else if (builder.Length > 0 && builder[builder.Length - 1] != '_')
                {
                    builder.Append('_');
                }
            }

            var identifier = builder.ToString().TrimEnd('_');
            if (identifier.Length == 0 || char.IsDigit(identifier[0]))
            {
                identifier = "_" + identifier;
            }

            var unique = identifier;
            for (var i = 1; !_used.Add(unique); i++)
            {
                unique = identifier.TrimEnd('_') + "_" + i;
            }

            return unique;
        }
    }
}
