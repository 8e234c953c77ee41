/*
 * Data type contract that adds equality comparison and a hash code.
 */
using System;
using _3S.ElreVia.DataSourcesObject.Provider;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources {
  public interface IOpcUaType : IDataType, IEquatable<IOpcUaType> {

    int GetHashCode();
  }
}
