// Stand-in for the Unibase host: container, identity, keys, providers and helpers.
using System.Dynamic;
using Newtonsoft.Json;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;

namespace Unibase.Dependency
{
    public partial interface IUnibaseContainer
    {
        void RegisterType<TInterface, TImplementation>() where TImplementation : TInterface;
        void RegisterInstance<TInterface>(TInterface instance);
    }

    public partial interface IDependencyProvider
    {
        void BuildContainer(IUnibaseContainer container);
    }

    /// <summary>The host's container: a type is registered for an interface, and resolved anew each time.</summary>
    public static partial class DependencyConfig
    {
        private static readonly Dictionary<Type, Func<object>> Registrations = new Dictionary<Type, Func<object>>();

        public static IUnibaseContainer Container { get; } = new UnibaseContainer();

        public static T Resolve<T>() => (T)Resolve(typeof(T));

        public static object Resolve(Type type)
        {
            if (Registrations.TryGetValue(type, out var create))
                return create();
            if (!type.IsAbstract && !type.IsInterface)
                return Activator.CreateInstance(type, true);
            throw new InvalidOperationException("Nothing is registered for " + type.FullName);
        }

        public static Type Registered(Type type) => Registrations.TryGetValue(type, out var create) ? create().GetType() : null;

        private class UnibaseContainer : IUnibaseContainer
        {
            public void RegisterType<TInterface, TImplementation>() where TImplementation : TInterface =>
                Registrations[typeof(TInterface)] = () => Activator.CreateInstance(typeof(TImplementation), true);

            public void RegisterInstance<TInterface>(TInterface instance) => Registrations[typeof(TInterface)] = () => instance;
        }

        public class ServiceProvider : IServiceProvider
        {
            /// <summary>
            /// Resolve throws InvalidOperationException for an interface or abstract type that has
            /// no registration, unlike the IServiceProvider contract, under which GetService
            /// returns null for a service it lacks. An unregistered concrete type is created
            /// through Activator instead of being refused.
            /// </summary>
            public object GetService(Type serviceType) => Resolve(serviceType);
        }
    }
}

namespace Unibase.Providers
{
    public partial interface IStartupProvider
    {
        void Initialize();
    }
}

namespace Unibase.Security.Principal
{
    public partial class UserSetting
    {
        public string SettingName { get; set; }
        public object SettingValue { get; set; }
    }

    /// <summary>The signed-in user and the settings the host and plug-ins keep for it.</summary>
    public partial class AppIdentity
    {
        public static event Action<AppIdentity> OnIdentityCreated;

        public AppIdentity(string name, long userId)
        {
            Name = name;
            UserId = userId;
        }

        public long UserId { get; set; }
        public string Name { get; set; }
        public long TenantId { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsRestrictedUser { get; set; }
        public List<UserSetting> Settings { get; set; } = new List<UserSetting>();

        public UserSetting GetSetting(string name) => Settings.FirstOrDefault(s => string.Equals(s.SettingName, name, StringComparison.OrdinalIgnoreCase));

        public void AddSetting(string name, object value)
        {
            Settings.RemoveAll(s => string.Equals(s.SettingName, name, StringComparison.OrdinalIgnoreCase));
            Settings.Add(new UserSetting { SettingName = name, SettingValue = value });
        }

        /// <summary>Signs the identity in: the host raises OnIdentityCreated.</summary>
        public static AppIdentity SignIn(AppIdentity identity)
        {
            OnIdentityCreated?.Invoke(identity);
            return identity;
        }

        public override string ToString() => JsonConvert.SerializeObject(new { UserId, Name, TenantId });
    }
}

namespace Unibase.Platform.Keys
{
    public enum ModuleType
    {
        Micro
    }

    public enum UniqueType
    {
        ActionProvider
    }

    public partial class UniqueKey
    {
        public UniqueKey(string company, ModuleType moduleType, string module, string app, UniqueType type, string name)
        {
        }
    }
}

namespace Unibase.Platform.Forms.Requests
{
    public partial class DocParameter
    {
        public string DocType { get; set; }
        public string PrimaryKeyColumn { get; set; }
        public string Pk_DatatypeUniqueKey { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }
}

namespace Unibase.Platform.Forms.Providers
{
    using Unibase.Platform.Managers;

    public enum FormActionType
    {
        ActionBased = 3
    }

    public partial class FormActionProviderObject
    {
        public object IdValue { get; set; }
        public ExpandoObject RequestObject { get; set; }
        public List<DocParameter> DocParametersList { get; set; } = new List<DocParameter>();
        public long DefaultPKValue { get; set; }
        public bool IsCreateForm { get; set; }
    }

    public partial class FormActionResponse
    {
        public ExpandoObject Obj { get; set; }
        public long PkValue { get; set; }
        public string Data { get; set; }
    }

    public partial interface IFormActionProvider
    {
        string FormActionName { get; }
        int ActionType { get; }
        Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject);
    }

    public partial class BaseFormActionProvider : BaseManager
    {
        public virtual bool isOptional => false;
    }

    public partial class ScanActionObject
    {
        public Dictionary<string, object> ParameterList { get; set; } = new Dictionary<string, object>();
    }

    public partial class ScanActionResult
    {
    }

    public partial interface IScanActionProvider
    {
        string ScanActionName { get; }
        Task<SelectResponse<ScanActionResult>> ExecuteAsync(SelectRequest srequest, ScanActionObject obj);
    }
}

namespace Unibase.Platform.DataSources.Attributes
{
    public abstract class ApiMethodAttribute : Attribute
    {
        public string UniqueName { get; set; }
        public string ApiName { get; set; }
        public string AppName { get; set; }
        public string Description { get; set; }
        public string PackageName { get; set; }
        public string ModuleName { get; set; }
        public string MethodName { get; set; }
        public string ParamName1 { get; set; }
        public string ParamName2 { get; set; }
        public string ParamName3 { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SelectMethodAttribute : ApiMethodAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionMethodAttribute : ApiMethodAttribute
    {
    }
}

namespace Unibase.Core.Helpers
{
    public static partial class JsonHelper
    {
        public static T DeserializeJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public static dynamic DeserializeJson(string json, Type type) => JsonConvert.DeserializeObject(json, type);
    }
}

namespace Unibase.Core.Helpers.AutoComplete
{
    public partial class Option
    {
        public Option(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; set; }
        public string Value { get; set; }
    }
}

namespace Unibase.Platform.Helpers
{
    public static partial class RoundHelper
    {
        public static decimal AwayFromZero(SelectRequest request, decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

        public static decimal AwayFromZero(decimal value, int decimals) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);
    }
}
