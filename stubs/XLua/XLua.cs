// Stand-in for XLua, the third-party Lua binding: LuaEnv, LuaTable, LuaFunction, the attributes and
// XLua.LuaDLL.Lua, written over the NuGet package MoonSharp, which runs the Lua code.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace XLua
{
    [AttributeUsage(AttributeTargets.All)] public class CSharpCallLuaAttribute : Attribute { }
    public enum GenFlag { No = 0, GCOptimize = 1 }
    [AttributeUsage(AttributeTargets.All)] public class LuaCallCSharpAttribute : Attribute { public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No) { } }

    public class LuaException : Exception { public LuaException(string message, Exception inner) : base(message, inner) { } }

    public class LuaEnv : IDisposable
    {
        public delegate byte[] CustomLoader(ref string filepath);
        internal static readonly Dictionary<IntPtr, KeyValuePair<Script, DynValue>> states = new Dictionary<IntPtr, KeyValuePair<Script, DynValue>>();
        static int nextState;
        internal readonly Script script;
        readonly List<CustomLoader> loaders = new List<CustomLoader>();
        readonly Dictionary<string, LuaDLL.lua_CSFunction> buildins = new Dictionary<string, LuaDLL.lua_CSFunction>();
        bool disposed;
        public LuaTable Global { get; private set; }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Script, LuaEnv> envs = new System.Runtime.CompilerServices.ConditionalWeakTable<Script, LuaEnv>();

        // Lua functions stored into [CSharpCallLua] fields become delegates of the field's type.
        static LuaEnv()
        {
            UserData.RegistrationPolicy = MoonSharp.Interpreter.Interop.InteropRegistrationPolicy.Automatic;
            foreach (Type t in typeof(LuaEnv).Assembly.GetTypes())
                foreach (System.Reflection.FieldInfo f in t.GetFields())
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) && f.IsDefined(typeof(CSharpCallLuaAttribute), false))
                    {
                        Type type = f.FieldType;
                        Script.GlobalOptions.CustomConverters.SetScriptToClrCustomConversion(DataType.Function, type, v =>
                        {
                            LuaEnv env;
                            envs.TryGetValue(v.Function.OwnerScript, out env);
                            return LuaTable.Convert(env, v, type);
                        });
                    }
        }

        public LuaEnv()
        {
            script = new Script(CoreModules.Preset_Complete);
            script.Options.ScriptLoader = new Loader(this);
            script.Options.DebugPrint = s => UnityEngine.Debug.Log(s);
            Global = new LuaTable(this, script.Globals);
            envs.Add(script, this);
            script.Globals["CS"] = Namespace("");
        }

        // The CS table: CS.Name.Space.Type gives the C# type's static members to Lua.
        Table Namespace(string prefix)
        {
            Table t = new Table(script), meta = new Table(script);
            meta["__index"] = (Func<Table, string, DynValue>)((self, key) =>
            {
                Type type = null;
                foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies()) type = type ?? a.GetType(prefix + key);
                DynValue v = type != null ? UserData.CreateStatic(type) : DynValue.NewTable(Namespace(prefix + key + "."));
                self.Set(key, v);
                return v;
            });
            t.MetaTable = meta;
            return t;
        }

        public void AddLoader(CustomLoader loader) { loaders.Add(loader); }
        public void AddBuildin(string name, LuaDLL.lua_CSFunction initer) { buildins[name] = initer; }

        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            Check();
            // The chunk runs as a coroutine of its own, so that when it is called while Lua runs
            // (the console), its error unwinds only its own stack, as a protected call does.
            DynValue r = Run(() => script.CreateCoroutine(script.LoadString(chunk, env == null ? null : env.table, chunkName)).Coroutine.Resume());
            // A chunk that returns nothing gives null, as the binding's DoString does.
            return r == null || r.IsVoid() ? null : ToObjects(r);
        }
        /// <summary>
        /// Tick here only checks that the environment is not disposed, whereas XLua's Tick also
        /// does periodic housekeeping of the Lua state.
        /// </summary>
        public void Tick() { Check(); }
        /// <summary>
        /// This runs a .NET garbage collection, whereas XLua's FullGc runs a full collection of the
        /// Lua state itself.
        /// </summary>
        public void FullGc() { Check(); GC.Collect(); }
        /// <summary>
        /// Dispose here only sets the flag that makes later calls throw, whereas XLua's Dispose
        /// also closes the Lua state.
        /// </summary>
        public void Dispose() { disposed = true; }
        internal void Check() { if (disposed) throw new InvalidOperationException("try to use a disposed LuaEnv"); }

        internal static DynValue Run(Func<DynValue> f)
        {
            try { return f(); }
            catch (InterpreterException e) { throw new LuaException(e.DecoratedMessage ?? e.Message, e); }
        }
        internal static object[] ToObjects(DynValue r)
        {
            if (r == null || r.IsVoid()) return new object[0];
            if (r.Type == DataType.Tuple) { object[] a = new object[r.Tuple.Length]; for (int i = 0; i < a.Length; i++) a[i] = r.Tuple[i].ToObject(); return a; }
            return new[] { r.ToObject() };
        }

        // require goes to the built-in modules first, then to the loaders that were added.
        class Loader : ScriptLoaderBase
        {
            readonly LuaEnv env;
            readonly Dictionary<string, byte[]> resolved = new Dictionary<string, byte[]>();
            public Loader(LuaEnv env) { this.env = env; }
            // Each module is asked of the loaders once per require: resolving keeps the bytes for LoadFile.
            byte[] Find(string name)
            {
                byte[] kept;
                if (resolved.TryGetValue(name, out kept)) { resolved.Remove(name); return kept; }
                foreach (CustomLoader l in env.loaders) { string n = name; byte[] b = l(ref n); if (b != null) return b; }
                return null;
            }
            public override string ResolveModuleName(string modname, Table globalContext)
            {
                if (env.buildins.ContainsKey(modname)) return modname;
                byte[] b = Find(modname);
                if (b == null) return null;
                resolved[modname] = b;
                return modname;
            }
            public override bool ScriptFileExists(string name) { return env.buildins.ContainsKey(name) || Find(name) != null; }
            public override object LoadFile(string file, Table globalContext)
            {
                LuaDLL.lua_CSFunction b;
                if (env.buildins.TryGetValue(file, out b))
                {
                    IntPtr L;
                    lock (states) { L = new IntPtr(++nextState); states[L] = new KeyValuePair<Script, DynValue>(env.script, DynValue.Nil); }
                    b(L);
                    DynValue module;
                    lock (states) { module = states[L].Value; states.Remove(L); }
                    env.script.Globals["__buildin_" + file] = module;
                    return "return __buildin_" + file;
                }
                byte[] bytes = Find(file);
                return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
            }
        }
    }

    public class LuaBase : IDisposable
    {
        protected readonly LuaEnv env;
        internal LuaBase(LuaEnv env) { this.env = env; }
        /// <summary>
        /// Dispose is empty in this stub, whereas XLua's LuaBase.Dispose releases the reference it
        /// holds in the Lua registry.
        /// </summary>
        public virtual void Dispose() { }
    }

    public class LuaTable : LuaBase
    {
        internal readonly Table table;
        internal LuaTable(LuaEnv env, Table table) : base(env) { this.table = table; }

        public void Set<TKey, TValue>(TKey key, TValue value) { env.Check(); table[key] = value == null ? DynValue.Nil : DynValue.FromObject(env.script, value); }
        public T Get<T>(string key) { env.Check(); return (T)Convert(env, table.Get(key), typeof(T)); }
        public TValue Get<TKey, TValue>(TKey key) { env.Check(); return (TValue)Convert(env, table.Get(DynValue.FromObject(env.script, key)), typeof(TValue)); }
        public int Length { get { return table.Length; } }

        internal static object Convert(LuaEnv env, DynValue v, Type type)
        {
            if (v == null || v.IsNil()) return null;
            if (type == typeof(LuaFunction)) return v.Type == DataType.Function ? new LuaFunction(env, v) : null;
            if (type == typeof(LuaTable)) return v.Type == DataType.Table ? new LuaTable(env, v.Table) : null;
            if (typeof(Delegate).IsAssignableFrom(type)) return v.Type == DataType.Function ? MakeDelegate(env, v, type) : null;
            return v.ToObject(type);
        }

        // A delegate of the asked type whose body calls the Lua function and converts its first result.
        static Delegate MakeDelegate(LuaEnv env, DynValue fn, Type type)
        {
            System.Reflection.MethodInfo invoke = type.GetMethod("Invoke");
            List<ParameterExpression> ps = new List<ParameterExpression>();
            foreach (System.Reflection.ParameterInfo p in invoke.GetParameters()) ps.Add(Expression.Parameter(p.ParameterType, p.Name));
            LuaFunction f = new LuaFunction(env, fn);
            Expression args = Expression.NewArrayInit(typeof(object), ps.ConvertAll(p => (Expression)Expression.Convert(p, typeof(object))));
            Expression call = Expression.Call(Expression.Constant(f), typeof(LuaFunction).GetMethod("CallReturning", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic),
                Expression.Constant(invoke.ReturnType, typeof(Type)), args);
            Expression body = invoke.ReturnType == typeof(void) ? (Expression)call : Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda(type, body, ps).Compile();
        }
    }

    public class LuaFunction : LuaBase
    {
        readonly DynValue fn;
        internal LuaFunction(LuaEnv env, DynValue fn) : base(env) { this.fn = fn; }
        public object[] Call(params object[] args)
        {
            env.Check();
            return LuaEnv.ToObjects(LuaEnv.Run(() => env.script.Call(fn, args ?? new object[0])));
        }
        internal object CallReturning(Type type, object[] args)
        {
            env.Check();
            DynValue r = LuaEnv.Run(() => env.script.Call(fn, args));
            if (type == typeof(void)) return null;
            if (r.Type == DataType.Tuple) r = r.Tuple.Length > 0 ? r.Tuple[0] : DynValue.Nil;
            return LuaTable.Convert(env, r, type);
        }
        public void Action<T>(T a) { Call(a); }
    }
}

namespace XLua.LuaDLL
{
    /// <summary>
    /// Here L is not a native lua_State as in XLua but a counter-made key into LuaEnv.states, which
    /// Loader.LoadFile fills and reads around the call.
    /// </summary>
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        static void Return(IntPtr L, Func<Script, DynValue> make)
        {
            lock (LuaEnv.states) { Script s = LuaEnv.states[L].Key; LuaEnv.states[L] = new KeyValuePair<Script, DynValue>(s, make(s)); }
        }

        /// <summary>The cjson module: encode and decode, over MoonSharp's JSON converter.</summary>
        public static int LoadCjson(IntPtr L)
        {
            Return(L, s =>
            {
                Table t = new Table(s);
                t["encode"] = (Func<Table, string>)(v => MoonSharp.Interpreter.Serialization.Json.JsonTableConverter.TableToJson(v));
                t["decode"] = (Func<string, Table>)(j => MoonSharp.Interpreter.Serialization.Json.JsonTableConverter.JsonToTable(j, s));
                return DynValue.NewTable(t);
            });
            return 1;
        }

        /// <summary>The proto module is a native protobuf codec that is not here: an empty module.</summary>
        public static int LoadProto(IntPtr L)
        {
            Return(L, s => DynValue.NewTable(new Table(s)));
            return 1;
        }
    }
}
