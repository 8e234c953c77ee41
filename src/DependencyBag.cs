/*
 * Holds the service providers that the component model injects when the bag is constructed;
 * APEnvironment creates one bag lazily and reads every service through it. Providers marked Shared
 * expose one common instance through Value, while the others are ISingleInstanceProvider objects
 * whose Create is called by APEnvironment's Create methods each time. Because injection happens
 * inside the constructor, the bag must be created only once the requested services are registered
 * with the component model.
 */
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
    /// Provides dependencies through constructor injection.
    /// </summary>
    internal class DependencyBag : IDependencyInjectable
    {
        public DependencyBag()
        {
            // Passing GetType() rather than a fixed type makes the component model inspect the
            // attributed properties of the actual runtime type of this instance.
            global::_3S.ElreVia.Core.ComponentModel.ComponentModel.Singleton.InjectDependencies(this, GetType());
        }

        /// <summary>
        /// Shared = true requests an ISharedSingleInstanceProvider, so every caller of
        /// APEnvironment.ObjectMgr gets the same object from Value.
        /// </summary>
        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IObjectManager20> ObjectMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IEngine11> EngineProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ILanguageModelManager30> LanguageModelMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IObjectManagerUtilities3> ObjectMgrUtilitiesProvider { get; private set; }

        /// <summary>
        /// InjectSpecificInstance selects the implementation registered under this type GUID
        /// instead of any implementation of the interface; APEnvironment.CreateIecIdentifierCreator
        /// calls Create on it for each use.
        /// </summary>
        [InjectSpecificInstance("{57CD636A-464F-4FDE-BD57-5928ECA799A0}")]
        public ISingleInstanceProvider<IIecIdentifierCreator> IecIdentifierCreatorProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IOpcUaInformationModelRepository> OpcUaInformationModelRepositoryProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IInformationModelService> InformationModelServiceProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<INodeExpansionService3> NodeExpansionServiceProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<INodeTypeService> NodeTypeServiceProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ITargetSettingsManager> TargetSettingsMgrProvider { get; private set; }


        //for compatibility
        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ITargetSettingsProvider> TargetSettingsProviderProvider { get; private set; }

        /// <summary>
        /// Without Shared the provider is an ISingleInstanceProvider, and
        /// APEnvironment.CreateInputAssistantService calls Create on it, so callers should expect a
        /// separate instance per call rather than a shared one.
        /// </summary>
        [InjectSingleInstance]
        public ISingleInstanceProvider<IInputAssistantService> InputAssistantServiceProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<IVariablesInputAssistantCategory> VariablesInputAssistantCategoryProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<ISingleLineIECTextEditor12> SingleLineIECTextEditorProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<IIntelliSenseBuilder> IntelliSenseBuilderProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<IRequiredPlaceholderLibrary> RequiredPlaceholderLibraryProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ILibraryLoader12> LibraryLoaderProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<IRequiredInterfaceLibrary> RequiredInterfaceLibraryProvider { get; private set; }

        /// <summary>
        /// Besides Create, APEnvironment reads this provider's TypeGuid to expose
        /// PlaceholderResolutionTypeGuid.
        /// </summary>
        [InjectSingleInstance]
        public ISingleInstanceProvider<ILibraryPlaceholderResolution> PlaceholderResolutionProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IOptionStorage> OptionStorageProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

        /// <summary>
        /// Optional = true lets injection succeed when no security manager is registered, so
        /// callers of APEnvironment.SecurityMgrOrNull must handle its absence.
        /// </summary>
        [InjectSingleInstance(Shared = true, Optional = true)]
        public ISharedSingleInstanceProvider<ISecurityManager5> SecurityMgrProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<IPOUObject> POUObjectProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<ISTImplementationObject> STImplementationObjectProvider { get; private set; }


        /// <summary>
        /// Empty because nothing has to be done once the properties have been injected; the method
        /// exists to satisfy IDependencyInjectable.
        /// </summary>
        public void InjectionComplete()
        {
        }

        /// <summary>
        /// Also an IDependencyInjectable member; the bag needs no initialization of its own,
        /// whatever the value of firstCall.
        /// </summary>
        public void Initialize(bool firstCall)
        {
        }
    }
}
