using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.DataSourcesObject;
using _3S.ElreVia.DataSourcesObject.Provider;

namespace ELREVIA.OpcUaClientEditor.Datasources {
  public interface IAbstractBrowser<TNode> {
    /// <summary>
    /// Reference to Root Node of Browser Tree or in case of sub-browser reference to sub-root node (known as expansion)
    /// Never NULL (client code does not check implicitly)
    /// </summary>
    TNode Root { get; }

    /// <summary>
    /// Fetches all child nodes of a node on a server; Note that this is performance sensitive. In case of multiple objects an child node will be
    /// fetched for each
    /// </summary>
    /// <param name="node">Node to be expanded</param>
    /// <param name="abortSource">Progress callback used to cancel the operation</param>
    /// <returns>Sequence of child nodes</returns>
    IEnumerable<TNode> GetComponents(TNode node, IProgressCallback abortSource);

    /// <summary>
    /// Gets the displayed name of a given node
    /// </summary>
    string GetBaseName(TNode node);

    /// <summary>
    /// Gets the NodeId of a given node (may not be available in subinstances)
    /// </summary>
    ExpandedNodeId GetNodeId(TNode node);

    /// <summary>
    /// Gets the Access Level
    /// </summary>
    BrowseAccess GetAccessLevel(TNode node);

    /// <summary>
    /// returns built-in type (in case of value node  only) and value type is known to server.
    /// </summary>
    BuiltInType TryBrowseValueType(TNode variablenode);

    /// <summary>
    /// returns values in case bith value type and value rank are known to server
    /// </summary>
    IEnumerable<EnumValue> TryBrowseEnumerationValues(TNode variablenode, IProgressCallback abortSource);

    /// <summary>
    /// Messages collected from failures during browsing, so a browse can continue past a failing
    /// node and report afterwards.
    /// </summary>
    IEnumerable<string> ExceptionsWhileBrowsing { get; }

    /// <summary>
    /// Check, whether TNode is implementing a variable node. In that case, it provides informations about ValueRank, Dimensions, DataType.
    /// </summary>
    bool IsVariable(TNode node, out int valueRank, out IEnumerable<uint> dimensions, out IEnumerable<NodeId> dataType, out string typeName);

    /// <summary>
    /// Check, whether TNode is an object. If true, will provide type name.
    /// Types like Enumeration are object types as well, but not necessarily creatable.
    /// </summary>
    /// <param name="typeName">name of type in case it is an object</param>
    /// <returns>true =>TNode is object type</returns>
    bool IsObject(TNode node, out string typeName);

    /// <summary>
    /// Indicates, that TNode is representing a node that can disappear from the underlaying source due to a defect cable contact or
    /// any other reason receding in the trouble zone of the underlaying provider.
    /// </summary>
    /// <returns>true => node may become invisible in source</returns>
    bool IsVolatileNode(TNode node);

  }

  #region Type checking delegates

  /// <summary>
  /// Returns true when the given text is an acceptable value for the checked type.
  /// </summary>
  public delegate bool IsValidValueCheck(string stValue);
  #endregion // Type checking delegates

  #region Type Checking & Value restriction enums

  /// <summary>
  /// Marks where a value comes from; None is the default zero value.
  /// </summary>
  public enum SourcePositionId {
    None = 0,
    DynamicVariable = 1
  }
  #endregion
}
