// Does the host's part: opens the database, applies the schemas, registers the stand-in's managers,
// runs the plug-in's dependency and startup providers, signs the user in and runs one request.
using System.Dynamic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Providers;
using Unibase.Security.Principal;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Assembly holding the platform's form providers. Start registers its concrete classes by
        /// naming convention and runs its .sql resources before the plug-in's.
        /// </summary>
        private static readonly Assembly HostAssembly = typeof(BaseFormActionProvider).Assembly;
        /// <summary>
        /// Loaded by simple name when the class is initialized, so a missing assembly fails the
        /// first use of Host. Every later scan for providers, API methods and types reads only this
        /// assembly.
        /// </summary>
        private static readonly Assembly PlugIn = Assembly.Load("CALBETRA");
        /// <summary>
        /// Guards the once-per-process part of Start. The database registration and schema scripts
        /// sit above the check, so they repeat on every call.
        /// </summary>
        private static bool _started;

        /// <summary>
        /// Resolved from the container on each access rather than cached, so Start must have
        /// registered a context first.
        /// </summary>
        public static SqliteDbContext Db => DependencyConfig.Resolve<SqliteDbContext>();

        /// <summary>Opens (or creates) the database and, once per process, registers the host's managers and runs the plug-in's providers.</summary>
        public static void Start(string databasePath)
        {
            var db = new SqliteDbContext("Data Source=" + databasePath);
            // Registered under both the concrete type and IDbContext, so either lookup yields this
            // same instance.
            DependencyConfig.Container.RegisterInstance(db);
            DependencyConfig.Container.RegisterInstance<IDbContext>(db);
            // Runs each embedded resource ending in .sql as one script, host assembly first and
            // each assembly's scripts in name order. Reopening an existing database file runs them
            // all against it again.
            foreach (var assembly in new[] { HostAssembly, PlugIn })
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".sql")).OrderBy(n => n))
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                        db.Execute(reader.ReadToEnd(), null);
            if (_started)
                return;
            _started = true;
            // Open generic RegisterType, closed below with (contract, implementation) pairs so
            // that types known only at run time can be registered.
            var register = typeof(IUnibaseContainer).GetMethod(nameof(IUnibaseContainer.RegisterType));
            register.MakeGenericMethod(typeof(IRepository), typeof(Repository)).Invoke(DependencyConfig.Container, null);
            foreach (var type in HostAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
                foreach (var contract in type.GetInterfaces().Where(i => i.Name == "I" + type.Name))
                    register.MakeGenericMethod(contract, type).Invoke(DependencyConfig.Container, null);
            // Order matters here. Host registrations come first, then the plug-in's dependency
            // providers add to the same container, then startup providers run and can resolve
            // anything registered so far; true allows non-public constructors.
            foreach (var type in PlugIn.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IDependencyProvider).IsAssignableFrom(t)))
                ((IDependencyProvider)Activator.CreateInstance(type, true)).BuildContainer(DependencyConfig.Container);
            foreach (var type in PlugIn.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IStartupProvider).IsAssignableFrom(t)))
                ((IStartupProvider)Activator.CreateInstance(type, true)).Initialize();
        }

        /// <summary>Signs the request's user in and runs the one call it names; answers the identity, the call's response and the request's data as JSON.</summary>
        public static async Task<string> RunAsync(string requestJson)
        {
            // Dates stay strings and non-integer numbers parse as decimal, so Value yields string,
            // long or decimal rather than DateTime or double.
            var request = JsonConvert.DeserializeObject<JObject>(requestJson, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal });
            // A missing user section signs in an identity with a null name, ids 0 and both flags
            // false. A user value that is not an object throws on the cast.
            var user = (JObject)request["user"] ?? new JObject();
            var identity = new AppIdentity((string)user["name"], (long?)user["userId"] ?? 0)
            {
                TenantId = (long?)user["tenantId"] ?? 0,
                IsAdmin = (bool?)user["isAdmin"] ?? false,
                IsRestrictedUser = (bool?)user["isRestrictedUser"] ?? false
            };
            // Setting values pass through Value, so nested objects arrive as ExpandoObject and
            // arrays as JsonList.
            foreach (var setting in (JObject)user["settings"] ?? new JObject())
                identity.AddSetting(setting.Key, Value(setting.Value));
            // Signed in before dispatch, so the provider or method runs under this identity.
            AppIdentity.SignIn(identity);

            // This same action instance is serialized at the end, so any changes the call makes to
            // Data show in the output.
            var action = new ActionRequest { Identity = identity, Data = Value(request["data"]) };
            foreach (var item in (JObject)request["query"] ?? new JObject())
                action.Query[item.Key] = Value(item.Value);
            object response = null;
            // Only one call runs, checked in the order formAction, scanAction, method. With none
            // of the three, response stays null and the identity and data are still output.
            if (request["formAction"] != null)
                response = await FormActionAsync(action, (string)request["formAction"], request);
            else if (request["scanAction"] != null)
                response = await ScanActionAsync(action, (string)request["scanAction"], request);
            else if (request["method"] != null)
                response = await MethodAsync(action, (string)request["method"], (JObject)request["object"] ?? new JObject());

            // Read after the call, so settings it added or changed appear in the output. Two
            // settings with the same name make ToDictionary throw.
            var settings = identity.Settings.ToDictionary(s => s.SettingName, s => s.SettingValue);
            var output = new { identity = new { userId = identity.UserId, settings }, response, data = action.Data };
            // Reference loops in the response or data are skipped instead of making serialization
            // throw.
            return JsonConvert.SerializeObject(output, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        /// <summary>A JSON value as the platform hands it on: objects as ExpandoObject, arrays as JsonList, whole numbers as long, others as decimal.</summary>
        public static object Value(JToken token)
        {
            // Worked example: {"a":1,"b":[2.5,"x"]} becomes an ExpandoObject with a = 1L and b =
            // JsonList [2.5m, "x"], given RunAsync's decimal parsing. A JSON null comes back as
            // null.
            switch (token)
            {
                case null:
                    return null;
                case JObject obj:
                    IDictionary<string, object> expando = new ExpandoObject();
                    foreach (var property in obj)
                        expando[property.Key] = Value(property.Value);
                    return expando;
                case JArray array:
                    var list = new JsonList();
                    list.AddRange(array.Select(Value));
                    return list;
                default:
                    return ((JValue)token).Value;
            }
        }

        private static async Task<object> FormActionAsync(ActionRequest action, string name, JObject request)
        {
            // Throws InvalidOperationException when no provider has that name. Providers builds
            // instances lazily, so types after the first match are never constructed.
            var provider = Providers<IFormActionProvider>().First(p => p.FormActionName == name);
            // The object section must be a JSON object, since only those become ExpandoObject;
            // when absent, an empty one is used.
            var values = (ExpandoObject)Value(request["object"] ?? new JObject());
            var docParameters = ((JArray)request["docParameters"] ?? new JArray()).Select(d => DocParameter((JObject)d)).ToList();
            IDictionary<string, object> requestObject = values;
            // For ActionType 2 the values are wrapped under RequestObj, with the typed documents
            // under DocParameters. For any other type the values themselves are the request
            // object, and DocParametersList carries the documents in both cases.
            if (provider.ActionType == 2)
            {
                requestObject = new ExpandoObject();
                requestObject["RequestObj"] = values;
                requestObject["DocParameters"] = docParameters;
            }
            var providerObject = new FormActionProviderObject
            {
                IdValue = Value(request["id"]),
                RequestObject = (ExpandoObject)requestObject,
                DocParametersList = docParameters,
                DefaultPKValue = (long?)request["pk"] ?? 0,
                IsCreateForm = (bool?)request["isCreateForm"] ?? false
            };
            return await provider.ExecuteAsync(action, providerObject);
        }

        /// <summary>A document's values typed by the declared column types of its table.</summary>
        private static DocParameter DocParameter(JObject doc)
        {
            var docType = (string)doc["docType"];
            var types = Db.Table($"SELECT name, type FROM pragma_table_info('{docType}')", null).Rows.Cast<System.Data.DataRow>()
                .ToDictionary(r => r["name"].ToString(), r => r["type"].ToString().ToUpperInvariant(), StringComparer.OrdinalIgnoreCase);
            var parameters = new Dictionary<string, object>();
            foreach (var item in (JObject)doc["parameters"] ?? new JObject())
            {
                var value = Value(item.Value);
                // Only non-null values whose key names a column are converted, by exact declared
                // type. An integer column turns 5 into 5L and INT turns 2.5m into 2 (rounding to
                // even), while VARCHAR(20) falls to the string case.
                if (value != null && types.TryGetValue(item.Key, out var type))
                    value = type switch
                    {
                        "INTEGER" or "BIGINT" => Convert.ToInt64(value),
                        "INT" or "SMALLINT" => Convert.ToInt32(value),
                        "BOOLEAN" => Convert.ToBoolean(value),
                        "DECIMAL" => Convert.ToDecimal(value),
                        "DATETIME" => Convert.ToDateTime(value),
                        _ => value.ToString()
                    };
                parameters[item.Key] = value;
            }
            return new DocParameter
            {
                DocType = docType,
                PrimaryKeyColumn = (string)doc["primaryKeyColumn"],
                Pk_DatatypeUniqueKey = (string)doc["pkDatatype"],
                Parameters = parameters
            };
        }

        private static async Task<object> ScanActionAsync(ActionRequest action, string name, JObject request)
        {
            // Matches the provider by name as form actions do. The object section, which must be a
            // JSON object, is copied into a fresh dictionary.
            var provider = Providers<IScanActionProvider>().First(p => p.ScanActionName == name);
            var values = (IDictionary<string, object>)Value(request["object"] ?? new JObject());
            return await provider.ExecuteAsync(SelectRequest.FromRequest(action), new ScanActionObject { ParameterList = values.ToDictionary(v => v.Key, v => v.Value) });
        }

        /// <summary>
        /// Creates a new instance of every concrete plug-in type assignable to T on each
        /// enumeration; nothing is cached.
        /// </summary>
        private static IEnumerable<T> Providers<T>() =>
            PlugIn.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t)).Select(t => (T)Activator.CreateInstance(t, true));

        /// <summary>Runs an API method by its UniqueName, or Type.Method on what the container hands out for that type.</summary>
        private static async Task<object> MethodAsync(ActionRequest action, string name, JObject values)
        {
            object target;
            MethodInfo method;
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            // A method whose ApiMethod UniqueName matches anywhere in the plug-in wins. Otherwise
            // the default tuple leaves m null and the name is read as Type.Method.
            var api = PlugIn.GetTypes().SelectMany(t => t.GetMethods(flags).Where(m => m.GetCustomAttribute<ApiMethodAttribute>()?.UniqueName == name).Select(m => (t, m))).FirstOrDefault();
            if (api.m != null)
            {
                method = api.m;
                target = Instance(api.t);
            }
            else
            {
                // Splits at the last dot: PaymentApi.Create gives type PaymentApi and method
                // Create, matched by simple type name. A name without a dot makes Substring throw.
                var typeName = name.Substring(0, name.LastIndexOf('.'));
                var methodName = name.Substring(name.LastIndexOf('.') + 1);
                var type = PlugIn.GetTypes().First(t => t.Name == typeName);
                target = Instance(type);
                // Among overloads with that name, the one with the most parameters is chosen.
                method = type.GetMethods(flags).Where(m => m.Name == methodName).OrderByDescending(m => m.GetParameters().Length).First();
            }
            var attribute = method.GetCustomAttribute<ApiMethodAttribute>();
            // Alternate JSON names for the first three parameters that are neither ActionRequest
            // nor SelectRequest.
            var names = new[] { attribute?.ParamName1, attribute?.ParamName2, attribute?.ParamName3 };
            var position = 0;
            var arguments = method.GetParameters().Select(p =>
            {
                // These two parameter types are filled from the action and return before the
                // position counter, so the counter advances only for data parameters.
                if (p.ParameterType == typeof(ActionRequest))
                    return action;
                if (p.ParameterType == typeof(SelectRequest))
                    return SelectRequest.FromRequest(action);
                var paramName = names.ElementAtOrDefault(position++);
                var token = values.Properties().FirstOrDefault(v => string.Equals(v.Name, p.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(v.Name, paramName, StringComparison.OrdinalIgnoreCase))?.Value;
                // ExpandoObject and object parameters take the matched value, or the whole object
                // section when nothing matched. Other parameters are deserialized from the token;
                // with no match they get null, which reflection turns into the default value for
                // value types.
                if (p.ParameterType == typeof(ExpandoObject) || p.ParameterType == typeof(object))
                    return Value(token ?? values);
                return token?.ToObject(p.ParameterType);
            }).ToArray();
            // Exceptions thrown inside the method arrive wrapped in TargetInvocationException.
            var result = method.Invoke(target, arguments);
            if (result is Task task)
            {
                await task;
                // Task results are awaited; Task<T> yields its Result read by reflection, and a
                // plain Task yields null.
                return method.ReturnType.IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
            }
            return result;
        }

        private static object Instance(Type type)
        {
            if (type.IsInterface)
                return DependencyConfig.Resolve(type);
            // A class is resolved through an interface the container maps to exactly this class,
            // so its dependencies are injected. Otherwise it is constructed directly.
            var contract = type.GetInterfaces().FirstOrDefault(i => DependencyConfig.Registered(i) == type);
            return contract != null ? DependencyConfig.Resolve(contract) : Activator.CreateInstance(type, true);
        }
    }
}
