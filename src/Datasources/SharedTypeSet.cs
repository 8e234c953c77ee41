/*
 * Interns OPC UA types so that equal ones share one instance: Add returns the stored equal type if
 * there is one, else stores and returns the given one; e.g. adding A and then an equal B returns A
 * both times. Null passes through and is not stored.
 */
using System.Collections.Generic;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    public class SharedTypeSet : IEnumerable<IOpcUaType>
    {
        readonly Dictionary<IOpcUaType, IOpcUaType> _types = new Dictionary<IOpcUaType, IOpcUaType>();

        public IOpcUaType Add(IOpcUaType type)
        {
            if(type == null)
            {
                return null;
            }

            if(_types.TryGetValue(type, out var ret))
            {
                return ret;
            }

            return _types[type] = type;
        }

        public IEnumerator<IOpcUaType> GetEnumerator()
        {
            return _types.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
