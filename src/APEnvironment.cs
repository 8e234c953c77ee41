using System;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.Options;
using _3S.ElreVia.Core.Security;
using _3S.ElreVia.Core.TargetSettings;
using _3S.ElreVia.IECTextEditor;
using _3S.ElreVia.InputAssistant;
using _3S.ElreVia.LibManObject;
using _3S.ElreVia.ObjectManagerUtilities;
using _3S.ElreVia.POUObject;
using _3S.ElreVia.STObject;
using ELREVIA.OpcUaDataModel.Domain.IecTypeMapping;
using ELREVIA.OpcUaDataModel.Domain.OpcUaInformationModel;
using ELREVIA.OpcUaInformationModelRepository;

namespace ELREVIA.OpcUaClientEditor
{
    /// <summary>
    /// Provides global static access to the dependency injected in <see cref="DependencyBag"/>, bypassing the injection process.
    /// <para/>Don't use this to access dependencies prematurely, e.g. don't use it during construction of a singleton that should support dependency injection. In such cases please rely on injection instead of using this.
    /// <para/>Due to the use of <see cref="Lazy{T}"/>, the dependencies initially injected in this class must be available in the object manager as singleton objects.
    /// </summary>
    internal static class APEnvironment
    {
        /// <summary>
        /// The bag, and with it all injection, is created on the first access to any member and is
        /// shared for the process lifetime.
        /// </summary>
        private static readonly Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());

        /// <summary>
        /// Properties return the shared singleton held by the provider; the Create methods below
        /// return a new instance on every call.
        /// </summary>
        public static IObjectManager20 ObjectMgr => s_bag.Value.ObjectMgrProvider.Value;
        public static IEngine11 Engine => s_bag.Value.EngineProvider.Value;
        public static ILanguageModelManager30 LanguageModelMgr => s_bag.Value.LanguageModelMgrProvider.Value;
        public static IObjectManagerUtilities3 ObjectMgrUtilities => s_bag.Value.ObjectMgrUtilitiesProvider.Value;
        public static IOpcUaInformationModelRepository OpcUaInformationModelRepository => s_bag.Value.OpcUaInformationModelRepositoryProvider.Value;
        public static IInformationModelService InformationModelService => s_bag.Value.InformationModelServiceProvider.Value;
        public static INodeExpansionService3 NodeExpansionService => s_bag.Value.NodeExpansionServiceProvider.Value;
        public static INodeTypeService NodeTypeService => s_bag.Value.NodeTypeServiceProvider.Value;
        /// <summary>
        /// The creator comes from a specific registered implementation rather than from any
        /// implementation of the interface.
        /// </summary>
        public static IIecIdentifierCreator CreateIecIdentifierCreator() => s_bag.Value.IecIdentifierCreatorProvider.Create();

        /// <summary>
        /// Target Settings Manager
        /// </summary>
        public static ITargetSettingsManager TargetSettingsMgr => s_bag.Value.TargetSettingsMgrProvider.Value;
        //for compatibility
        /// <summary>
        /// Target Settings Provider
        /// </summary>
        public static ITargetSettingsProvider TargetSettingsProvider => s_bag.Value.TargetSettingsProviderProvider.Value;

        public static IInputAssistantService CreateInputAssistantService() => s_bag.Value.InputAssistantServiceProvider.Create();
        public static IVariablesInputAssistantCategory CreateVariablesInputAssistantCategory() => s_bag.Value.VariablesInputAssistantCategoryProvider.Create();
        public static ISingleLineIECTextEditor12 CreateSingleLineIECTextEditor() => s_bag.Value.SingleLineIECTextEditorProvider.Create();
        public static IIntelliSenseBuilder CreateIntelliSenseBuilder() => s_bag.Value.IntelliSenseBuilderProvider.Create();

        /// <summary>
        /// Returns an instance of the <see cref="IRequiredPlaceholderLibrary"/> interface injected in the dependency manager with <see cref="DependencyBag.RequiredPlaceholderLibraryProvider"/>
        /// </summary>
        /// <returns>A new instance of the interface <see cref="IRequiredPlaceholderLibrary"/></returns>
        public static IRequiredPlaceholderLibrary CreateRequiredPlaceholderLibrary() => s_bag.Value.RequiredPlaceholderLibraryProvider.Create();
        public static ILibraryLoader12 LibraryLoader => s_bag.Value.LibraryLoaderProvider.Value;

        /// <summary>
        /// Returns an instance of the <see cref="IRequiredInterfaceLibrary"/> interface injected in the dependency manager with <see cref="DependencyBag.RequiredInterfaceLibraryProvider"/>
        /// </summary>
        /// <returns>A new instance of the interface <see cref="IRequiredInterfaceLibrary"/></returns>
        public static IRequiredInterfaceLibrary CreateRequiredInterfaceLibrary() => s_bag.Value.RequiredInterfaceLibraryProvider.Create();
        public static ILibraryPlaceholderResolution CreatePlaceholderResolution() => s_bag.Value.PlaceholderResolutionProvider.Create();
        /// <summary>
        /// Reads only the provider's type GUID, so no instance is created.
        /// </summary>
        public static Guid PlaceholderResolutionTypeGuid => s_bag.Value.PlaceholderResolutionProvider.TypeGuid;
        public static IOptionStorage OptionStorage => s_bag.Value.OptionStorageProvider.Value;
        public static IMessageServiceWithKeys MessageService => s_bag.Value.MessageServiceProvider.Value;
        /// <summary>
        /// The injection is optional, so this may be null and callers must check it.
        /// </summary>
        public static ISecurityManager5 SecurityMgrOrNull => s_bag.Value.SecurityMgrProvider.Value;

        public static IPOUObject CreatePOUObject() => s_bag.Value.POUObjectProvider.Create();
        public static ISTImplementationObject CreateSTImplementationObject() => s_bag.Value.STImplementationObjectProvider.Create();
    }
}
