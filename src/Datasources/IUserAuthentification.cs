/*
 * Describes a user credential by its token id and user name, and lets two credentials be compared
 * for equality.
 */
using _3S.ElreVia.Core;
using _3S.ElreVia.DataSourcesObject;
using _3S.ElreVia.DataSourcesObject.Provider;
using Opc.Ua;
using System;

namespace ELREVIA.OpcUaClientEditor.Datasources {
  public interface IUserAuthentification : IEquatable<IUserAuthentification> {
    int CmpOpcUaUserTokenId { get; }
    string UserName {
      get;
    }

  }
}
