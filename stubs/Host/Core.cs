// Stand-in for the host's core API (ELREVIA development environment): the declarations the plug-in uses,
// the engine's resource lookup, and empty declarations of services no job reaches. Not the host's own code.
using System;
using System.Reflection;
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.Core
{
    public interface IProgressCallback
    {
        bool Abortable { get; set; }
        bool Aborting { get; }
        void Finish();
        void NextTask(string stTask, int nItemsTotal, string stItemsUnit);
        void TaskProgress(string stItem);
        void TaskProgress(string stItem, int nItemsCompletedIncrement);
    }

    public interface IResourceManager
    {
        string GetString(Type resourceType, string name);
    }

    public interface IEngine11
    {
        IResourceManager ResourceManager { get; }
    }

    /// <summary>
    /// The engine: its resource manager reads the strongly typed resource class's own ResourceManager.
    /// </summary>
    [TypeGuid("{6D1E4F1B-7B0C-4E0E-9A53-0C6F1E7C2A01}")]
    public sealed class Engine : IEngine11, IResourceManager
    {
        public IResourceManager ResourceManager => this;

        public string GetString(Type resourceType, string name)
        {
            var property = resourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return ((System.Resources.ResourceManager)property.GetValue(null)).GetString(name);
        }
    }

    [Serializable]
    public class CancelledByUserException : Exception
    {
    }

    public interface IMessageServiceWithKeys
    {
    }
}

namespace _3S.ElreVia.Core.Messages
{
    public enum Severity
    {
        Information,
        Warning,
        Problem
    }
}

namespace _3S.ElreVia.Core.LanguageModel
{
    public interface ILanguageModelManager30
    {
    }

    public enum TypeClass
    {
        T_BOOL,
        T_BYTE,
        T_SINT,
        T_INT,
        T_UINT,
        T_DINT,
        T_UDINT,
        T_LINT,
        T_ULINT,
        T_REAL,
        T_LREAL,
        T_STRING,
        T_DATE_AND_TIME
    }
}

namespace _3S.ElreVia.Core.Options
{
    public interface IOptionStorage
    {
    }
}

namespace _3S.ElreVia.Core.Security
{
    using System.Security.Cryptography.X509Certificates;

    public interface ISecurityManager2
    {
        object X509CertificateProvider { get; }
    }

    public interface ISecurityManager5
    {
    }

    public enum X509UseCase
    {
        Security
    }

    public interface IX509CertificateProvider2
    {
        void VerifyCertificate(X509UseCase useCase, X509Certificate2 certificate, DateTime time, out bool isRevoked, out bool isUntrusted);
    }
}

namespace _3S.ElreVia.IECTextEditor
{
    public interface ISingleLineIECTextEditor12
    {
    }

    public interface IIntelliSenseBuilder
    {
    }
}

namespace _3S.ElreVia.InputAssistant
{
    public interface IInputAssistantService
    {
    }

    public interface IVariablesInputAssistantCategory
    {
    }
}

namespace _3S.ElreVia.ObjectManagerUtilities
{
    public interface IObjectManagerUtilities3
    {
    }
}

namespace _3S.ElreVia.POUObject
{
    public interface IPOUObject
    {
    }
}

namespace _3S.ElreVia.STObject
{
    public interface ISTImplementationObject
    {
    }
}

namespace _3S.ElreVia.Utilities
{
    using System.Collections.Generic;
    using System.IO;

    public class LList<T> : List<T>
    {
    }

    public static class AuthFile
    {
        public static void WriteAllLines(string path, IEnumerable<string> lines) => File.WriteAllLines(path, lines);
    }
}
