// Stand-in for the host's data sources API (ELREVIA development environment): the interfaces a data
// source provider implements and hands back to the host. Declarations only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;

namespace _3S.ElreVia.DataSourcesObject
{
    public interface IDataSourceObject
    {
    }
}

namespace _3S.ElreVia.DataSourcesObject.Provider
{
    using _3S.ElreVia.DataSourcesObject;

    public enum EFeatures
    {
    }

    [Flags]
    public enum BrowseAccess
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write
    }

    [Flags]
    public enum DataModelInformationFlags
    {
        None = 0,
        GenerateDataAreaParam = 1
    }

    public interface IProviderSettings
    {
    }

    public interface IProviderSettings3 : IProviderSettings
    {
        bool SupportsFeature(EFeatures eFeature);
        bool TopLevelVariablesAsGlobalScopeExpression { get; }
        bool UpdateAlwaysActiveByDefault { get; }
        bool IsRelevantForOpcUaTagMetric { get; }
        ulong TagCount { get; }
    }

    public interface IProviderSettingsControl
    {
        Control Control { get; }
        IProviderSettings Settings { get; set; }
    }

    public interface IProviderCodegeneration
    {
    }

    public interface IProviderCredentialsUserPassword
    {
        string Username { get; }
        string Password { get; }
    }

    public interface IProviderCredentialsProvider
    {
        IProviderCredentialsUserPassword GetUsernameAndPassword(string stMessage, ref bool bCancel);
    }

    public interface IProviderCredentialsProvider2 : IProviderCredentialsProvider
    {
        IProviderCredentialsUserPassword GetUsernameAndPassword(string stMessage, string stUsername, string stHint, ref bool bCancel);
    }

    public interface IAdditionalBrowseInfo
    {
        string GetGVLDeclarationSTSnippet();
    }

    public interface IAlarmConfigTextListInfo
    {
    }

    public interface IImagePoolInfo
    {
    }

    public interface ILibraryInfo
    {
        string DisplayName { get; }
    }

    public interface IDataType
    {
        string Name { get; }
        int Size { get; }
    }

    public interface IVariable
    {
        string Name { get; }
        IDataType Type { get; }
        BrowseAccess MaximalAccess { get; }
        bool ImplicitlyAdded { get; }
    }

    public interface IStructuredType : IDataType
    {
        IEnumerable<IVariable> Members { get; }
        int MemberCount { get; }
    }

    public interface IArrayDimension
    {
        int LowerBound { get; }
        int UpperBound { get; }
    }

    public interface IArrayType : IDataType
    {
        IDataType Base { get; }
        IArrayDimension[] Dimensions { get; }
        int MemberCount { get; }
    }

    public interface IEnumerationValue
    {
        long Value { get; }
        string Name { get; }
    }

    public interface IEnumerationType : IDataType
    {
        IEnumerable<IEnumerationValue> Enumerations { get; }
        int ValueCount { get; }
        IDataType BaseType { get; }
    }

    public interface IDataModelMessage
    {
        string Text { get; }
        Severity Severity { get; }
    }

    public interface IVariablesAndDataTypes
    {
        IEnumerable<IVariable> ToplevelVariables { get; }
        IEnumerable<IDataType> DataTypes { get; }
    }

    public interface IDataModelInformation
    {
        DataModelInformationFlags Flags { get; }
        IEnumerable<IDataModelMessage> Messages { get; }
        void FillObject(IDataSourceObject dso);
    }

    public interface IProvider
    {
        IEnumerable<IAdditionalBrowseInfo> AdditionalBrowseInfo { get; }
        IEnumerable<IAlarmConfigTextListInfo> TextListsInfo { get; }
        IEnumerable<IImagePoolInfo> ReferencedImages { get; }
        IEnumerable<ILibraryInfo> NecessaryLibraryInfos { get; }
        IDataModelInformation Browse(IProviderSettings settings, IProviderCredentialsProvider credentialsProvider, int projectHandleDatasources, Guid objectGuidContext);
        IProviderCodegeneration CreateCodegeneration();
        IProviderSettings CreateSettings();
        IProviderSettingsControl CreateSettingsControl();
    }

    public interface IProviderWithLengthyBrowse
    {
        IDataModelInformation Browse(IProviderSettings settings, IProviderCredentialsProvider credentialsProvider, int projectHandleDatasources, Guid objectGuidContext, IProgressCallback progressCallback);
    }

    public interface IOnlineConnectionErrorInfoProvider
    {
        bool GetErrorInformation(uint uiErrorCode, out string stMoreAccurateErrorInformation);
    }

    public interface IProviderFactory
    {
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        string Name { get; }
        IEnumerable<string> AssociatedLibraryNamespaces { get; }
        int Ordinal { get; }
        bool AcceptsProviderSettings(IProviderSettings settings);
        IProvider Create();
        bool IsSupported(int projectHandle, Guid applicationGuid);
    }
}
