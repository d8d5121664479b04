// Part of the stand-in for Acumatica ERP: graphs, graph extensions, [PXOverride] chains, actions and event handlers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace PX.Data
{
    public class PXGraph
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly string[] EventNames = { "RowSelecting", "RowSelected", "RowInserting", "RowInserted", "RowUpdated", "RowDeleting", "RowDeleted",
            "RowPersisting", "RowPersisted", "FieldUpdating", "FieldVerifying", "FieldUpdated" };
        static readonly ConcurrentDictionary<Type, MethodInfo[]> MethodsOf = new ConcurrentDictionary<Type, MethodInfo[]>();
        static readonly ConcurrentDictionary<Type, List<Handler>> HandlersOf = new ConcurrentDictionary<Type, List<Handler>>();
        static readonly ConcurrentDictionary<Type, Func<Func<object[], object>, Delegate>> DelegateMakers = new ConcurrentDictionary<Type, Func<Func<object[], object>, Delegate>>();
        static readonly Dictionary<Type, Type[]> ExtTypes = new Dictionary<Type, Type[]>();
        static Type[] scanned;
        internal readonly List<PXGraphExtension> Extensions = new List<PXGraphExtension>();

        sealed class Handler
        {
            public MethodInfo M;
            public string Event, Dac, Field;
            public Type Row, Wrapper, Del;
        }

        public PXGraph()
        {
            Caches = new PXCacheCollection(this);
            Views = new PXViewCollection();
            Actions = new PXActionCollection(this);
            FillMembers(this);
        }

        public PXCacheCollection Caches { get; }
        public PXViewCollection Views { get; }
        public PXActionCollection Actions { get; }
        public object UID { get; } = Guid.NewGuid();
        internal virtual Type PrimaryDac => null;
        internal PXView Primary => Views.Values.FirstOrDefault(v => v.ItemType == PrimaryDac) ?? Views.Values.FirstOrDefault();
        public string PrimaryView => Primary?.Name;
        public Type PrimaryItemType => Primary?.ItemType;

        public static T CreateInstance<T>() where T : PXGraph, new() => (T)CreateInstance(typeof(T));

        public static PXGraph CreateInstance(Type graphType)
        {
            var g = (PXGraph)graphType.GetConstructor(Type.EmptyTypes).Invoke(BindingFlags.DoNotWrapExceptions, null, null, null);
            g.AttachExtensions();
            return g;
        }

        public static void RegisterAssembly(Assembly assembly) => Types.Register(assembly);

        public T GetExtension<T>() where T : PXGraphExtension => Extensions.OfType<T>().FirstOrDefault();

        // The public entry: runs the [PXOverride] chain of the extensions around the write of every dirty cache.
        public virtual void Persist() => RunOverrides("Persist", Array.Empty<object>(), _ => { PersistCore(); return null; });

        // The primary cache first; again while persisting left caches dirty (numbering, details).
        internal void PersistCore()
        {
            var primary = Primary?.Cache;
            for (int pass = 0; pass < 3 && Caches.Values.Any(c => c.IsDirty); pass++)
                foreach (var c in Caches.Values.OrderBy(c => c == primary ? 0 : 1).ToList()) c.PersistRows();
        }

        public virtual void Clear()
        {
            foreach (var c in Caches.Values) c.Clear();
        }

        // Views and actions of the graph (or of an extension) are created before the constructor body runs.
        internal void FillMembers(object owner)
        {
            var chain = new List<Type>();
            for (var t = owner.GetType(); t != typeof(PXGraph) && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var f in chain.SelectMany(t => t.GetFields(Members)))
            {
                if (f.FieldType.IsAbstract) continue;
                object member = null;
                if (typeof(PXSelectBase).IsAssignableFrom(f.FieldType))
                {
                    var v = (PXSelectBase)Activator.CreateInstance(f.FieldType, this);
                    v.View.Name = f.Name;
                    Views[f.Name] = v.View;
                    member = v;
                }
                else if (typeof(PXAction).IsAssignableFrom(f.FieldType))
                    member = Actions[f.Name] = (PXAction)Activator.CreateInstance(f.FieldType, this, f.Name);
                if (member == null) continue;
                f.SetValue(owner, member);
                if (owner == this) continue;
                var own = GetType().GetField(f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (own != null && own.FieldType.IsInstanceOfType(member)) own.SetValue(this, member);
            }
        }

        static (Type Graph, Type BaseExt) ExtInfo(Type t)
        {
            for (var x = t.BaseType; x != null; x = x.BaseType)
                if (x.IsGenericType && x.GetGenericTypeDefinition() == typeof(PXGraphExtension<>)) return (x.GetGenericArguments()[0], null);
                else if (x.IsGenericType && x.GetGenericTypeDefinition() == typeof(PXGraphExtension<,>)) return (x.GetGenericArguments()[1], x.GetGenericArguments()[0]);
            return (null, null);
        }

        static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }

        static Type[] ExtensionTypes(Type graph)
        {
            lock (ExtTypes)
            {
                var all = Types.All();
                if (all != scanned) { ExtTypes.Clear(); scanned = all; }
                if (!ExtTypes.TryGetValue(graph, out var list))
                    ExtTypes[graph] = list = all.Where(t => typeof(PXGraphExtension).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                        .Select(t => (T: t, I: ExtInfo(t))).Where(x => x.I.Graph?.IsAssignableFrom(graph) == true)
                        .OrderBy(x => x.I.BaseExt == null ? 0 : 1).ThenBy(x => Depth(x.I.Graph)).ThenBy(x => x.T.FullName).Select(x => x.T).ToArray();
                return list;
            }
        }

        // Every extension of this graph type or its base types whose static IsActive() is true (or that has none).
        void AttachExtensions()
        {
            foreach (var t in ExtensionTypes(GetType()))
            {
                var baseExt = ExtInfo(t).BaseExt;
                if (baseExt != null && !Extensions.Any(baseExt.IsInstanceOfType)) continue;
                var isActive = t.GetMethod("IsActive", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (isActive?.ReturnType == typeof(bool) && !(bool)Call(isActive, null, null)) continue;
                var ext = (PXGraphExtension)Activator.CreateInstance(t);
                ext.graph = this;
                Extensions.Add(ext);
                FillMembers(ext);
            }
            foreach (var e in Extensions.ToList()) e.Initialize();
        }

        internal IEnumerable<object> Owners() => new object[] { this }.Concat(Extensions);

        internal static object Call(MethodInfo m, object target, object[] args) => m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

        static MethodInfo[] AllMethods(Type type) => MethodsOf.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (var x = t; x != null && x != typeof(PXGraph) && x != typeof(PXGraphExtension) && x != typeof(object); x = x.BaseType) chain.Insert(0, x);
            var seen = new HashSet<MethodInfo>();
            return chain.SelectMany(x => x.GetMethods(Members)).Where(m => !m.IsSpecialName && seen.Add(m.GetBaseDefinition())).ToArray();
        });

        // Makes a delegate of any type whose call runs f with the delegate's arguments.
        internal static Delegate MakeDelegate(Type type, Func<object[], object> f) => DelegateMakers.GetOrAdd(type, dt =>
        {
            var invoke = dt.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var fp = Expression.Parameter(typeof(Func<object[], object>), "f");
            Expression call = Expression.Invoke(fp, Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
            if (invoke.ReturnType != typeof(void)) call = Expression.Convert(call, invoke.ReturnType);
            var inner = Expression.Lambda(dt, call, ps);
            return Expression.Lambda<Func<Func<object[], object>, Delegate>>(Expression.Convert(inner, typeof(Delegate)), fp).Compile();
        })(f);

        // [PXOverride]: an extension method with the base method's name, and a delegate last, wraps the rest of the chain; one without it replaces it.
        internal object RunOverrides(string name, object[] args, Func<object[], object> inner)
        {
            var call = inner;
            foreach (var ext in Extensions.ToList())
                foreach (var m in AllMethods(ext.GetType()).Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.IsDefined(typeof(PXOverrideAttribute), true)))
                {
                    var ps = m.GetParameters();
                    var prev = call;
                    if (ps.Length == args.Length + 1 && typeof(Delegate).IsAssignableFrom(ps[ps.Length - 1].ParameterType))
                        call = a => Call(m, ext, a.Append(MakeDelegate(ps[ps.Length - 1].ParameterType, prev)).ToArray());
                    else if (ps.Length == args.Length)
                        call = a => Call(m, ext, a);
                }
            return call(args);
        }

        // An action's handler: the method named like the action (case-insensitively), on the graph or the extension declaring it.
        internal IEnumerable RunHandler(string action, PXAdapter adapter)
        {
            foreach (var owner in Owners())
            {
                var m = AllMethods(owner.GetType()).FirstOrDefault(x => string.Equals(x.Name, action, StringComparison.OrdinalIgnoreCase)
                    && !x.IsDefined(typeof(PXOverrideAttribute), true) && (x.ReturnType == typeof(void) || typeof(IEnumerable).IsAssignableFrom(x.ReturnType))
                    && (x.GetParameters().Length == 0 || x.GetParameters()[0].ParameterType == typeof(PXAdapter)));
                if (m == null) continue;
                var args = m.GetParameters().Select((p, i) => i == 0 ? adapter
                    : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                var r = RunOverrides(m.Name, args, a => Call(m, owner, a) is IEnumerable e ? e.Cast<object>().ToList() : null);
                return r as IEnumerable ?? adapter.Get();
            }
            return adapter.Get();
        }

        // A screen's round trip raises RowSelected for the primary view's current row before an action runs.
        internal void RaisePrimarySelected()
        {
            var v = Primary;
            var row = v?.Owner?.CurrentObject;
            if (row != null) Raise(v.Cache, "RowSelected", row, null, new PXRowSelectedEventArgs(row));
        }

        internal PXView ViewOf(Type dac) => Primary?.ItemType == dac ? Primary : Views.Values.FirstOrDefault(v => v.ItemType == dac) ?? Primary;

        // The data delegate of a view: a graph or extension method named like it, returning IEnumerable.
        internal (object Owner, MethodInfo M) DelegateOf(string view)
        {
            foreach (var owner in Owners().Reverse())
            {
                var m = AllMethods(owner.GetType()).FirstOrDefault(x => string.Equals(x.Name, view, StringComparison.OrdinalIgnoreCase)
                    && typeof(IEnumerable).IsAssignableFrom(x.ReturnType) && x.GetParameters().Length == 0 && !x.IsDefined(typeof(PXOverrideAttribute), true));
                if (m != null) return (owner, m);
            }
            return (null, null);
        }

        internal IEnumerable<object> RowsOf(Type dac) => Caches[dac].Rows();

        // The current row of a DAC: its cache's, else the primary's if it derives from it, else any derived cache's.
        internal object CurrentRow(Type dac)
        {
            object Cur(PXCache c) => c.Defaulting ?? c.Current;
            var caches = Caches.Values.ToList();
            var exact = caches.FirstOrDefault(c => c.GetItemType() == dac && Cur(c) != null);
            if (exact != null) return Cur(exact);
            var p = Primary?.ItemType;
            if (p != null && dac.IsAssignableFrom(p) && Cur(Caches[p]) != null) return Cur(Caches[p]);
            return caches.Where(c => dac.IsAssignableFrom(c.GetItemType())).Select(Cur).FirstOrDefault(x => x != null);
        }

        // Current<field>: the field of the current row; a keyless (setup) DAC with no current row gives its first row.
        internal object CurrentValue(Type field)
        {
            var f = DacField.Of(field);
            var row = CurrentRow(f.Dac);
            if (row == null && DacInfo.Of(f.Dac).Keys.Length == 0) row = RowsOf(f.Dac).FirstOrDefault();
            return row == null ? null : f.Get(row);
        }

        static List<Handler> Handlers(Type type) => HandlersOf.GetOrAdd(type, t =>
        {
            var list = new List<Handler>();
            foreach (var m in AllMethods(t))
            {
                var ps = m.GetParameters();
                if (m.Name == "_" && ps.Length >= 1 && ps[0].ParameterType.IsGenericType && ps[0].ParameterType.DeclaringType == typeof(Events))
                {
                    var pt = ps[0].ParameterType;
                    var ga = pt.GetGenericArguments();
                    list.Add(new Handler { M = m, Event = pt.Name.Split('`')[0], Row = ga[0], Field = ga.Length > 1 ? ga[1].Name : null, Wrapper = pt, Del = ps.Length > 1 ? ps[1].ParameterType : null });
                }
                else if (ps.Length >= 2 && ps[0].ParameterType == typeof(PXCache))
                {
                    var parts = m.Name.Split('_');
                    if ((parts.Length == 2 || parts.Length == 3) && parts[0].Length > 0 && EventNames.Contains(parts[parts.Length - 1]))
                        list.Add(new Handler { M = m, Event = parts[parts.Length - 1], Dac = parts[0], Field = parts.Length == 3 ? parts[1] : null, Del = ps.Length > 2 ? ps[2].ParameterType : null });
                }
            }
            return list;
        });

        // Runs the handlers of an event on the graph and its extensions, for the cache's DAC and its base DACs; one taking a delegate wraps those before it.
        internal void Raise(PXCache cache, string ev, object row, string field, object args)
        {
            var dac = cache.GetItemType();
            Action chain = null;
            foreach (var owner in Owners())
                foreach (var h in Handlers(owner.GetType()))
                {
                    if (h.Event != ev || !string.Equals(h.Field, field, StringComparison.OrdinalIgnoreCase)) continue;
                    if (h.Wrapper != null ? !h.Row.IsAssignableFrom(dac) : !DacNames(dac).Contains(h.Dac)) continue;
                    var prev = chain;
                    object[] Args()
                    {
                        if (h.Wrapper == null) return new[] { cache, args };
                        var w = (Events.IEventInit)Activator.CreateInstance(h.Wrapper);
                        w.Init(cache, args);
                        return new object[] { w };
                    }
                    if (h.Del == null) chain = () => { prev?.Invoke(); Call(h.M, owner, Args()); };
                    else chain = () => Call(h.M, owner, Args().Append(MakeDelegate(h.Del, _ => { prev?.Invoke(); return null; })).ToArray());
                }
            chain?.Invoke();
        }

        static IEnumerable<string> DacNames(Type t)
        {
            for (; t != null && typeof(IBqlTable).IsAssignableFrom(t); t = t.BaseType) yield return t.Name;
        }
    }

    public class PXGraph<TGraph> : PXGraph where TGraph : PXGraph, new() { }

    public class PXGraph<TGraph, TPrimary> : PXGraph<TGraph> where TGraph : PXGraph, new() where TPrimary : class, IBqlTable, new()
    {
        public PXSave<TPrimary> Save;
        public PXCancel<TPrimary> Cancel;
        public PXDelete<TPrimary> Delete;
        internal override Type PrimaryDac => typeof(TPrimary);
    }

    public abstract class PXGraphExtension
    {
        internal PXGraph graph;
        public virtual void Initialize() { }
    }

    public abstract class PXGraphExtension<TGraph> : PXGraphExtension where TGraph : PXGraph
    {
        public TGraph Base => (TGraph)graph;
    }

    public abstract class PXGraphExtension<TExtension, TGraph> : PXGraphExtension where TExtension : PXGraphExtension where TGraph : PXGraph
    {
        public TGraph Base => (TGraph)graph;
        public TExtension Base1 => graph.GetExtension<TExtension>();
    }

    public sealed class PXCacheCollection : Dictionary<Type, PXCache>
    {
        readonly PXGraph graph;
        internal PXCacheCollection(PXGraph graph) { this.graph = graph; }

        public new PXCache this[Type dac]
        {
            get
            {
                if (!TryGetValue(dac, out var c)) Add(dac, c = (PXCache)Activator.CreateInstance(typeof(PXCache<>).MakeGenericType(dac), graph));
                return c;
            }
        }
    }

    public sealed class PXViewCollection : Dictionary<string, PXView>
    {
        public PXViewCollection() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    public sealed class PXActionCollection : Dictionary<string, PXAction>
    {
        readonly PXGraph graph;
        internal PXActionCollection(PXGraph graph) : base(StringComparer.OrdinalIgnoreCase) { this.graph = graph; }

        public new PXAction this[string name]
        {
            get => TryGetValue(name, out var a) ? a : null;
            set => base[name] = value;
        }

        public void PressSave()
        {
            var save = Values.FirstOrDefault(a => a is ISaveAction);
            if (save != null) save.Press();
            else graph.Persist();
        }

    }

    public class PXAdapter
    {
        public PXAdapter(PXView view) { View = view; }
        public PXView View { get; }
        public bool MassProcess { get; set; }

        public IEnumerable Get()
        {
            var row = View?.Owner?.CurrentObject;
            return row == null ? new List<object>() : new List<object> { row };
        }
    }

    internal interface ISaveAction { }

    public abstract class PXAction
    {
        protected PXAction(PXGraph graph, string name) { Graph = graph; Name = name; }
        public PXGraph Graph { get; }
        public string Name { get; }
        public string DisplayName { get; set; }
        public bool Visible { get; private set; } = true;
        public bool Enabled { get; private set; } = true;
        internal readonly List<PXAction> Menu = new List<PXAction>();
        internal abstract Type ItemType { get; }

        public IEnumerable Press() => Press(new PXAdapter(Graph.ViewOf(ItemType)));

        public IEnumerable Press(PXAdapter adapter)
        {
            Graph.RaisePrimarySelected();
            return Run(adapter);
        }

        internal virtual IEnumerable Run(PXAdapter adapter) => Graph.RunHandler(Name, adapter);
        public void SetVisible(bool visible) => Visible = visible;
        public void SetEnabled(bool enabled) => Enabled = enabled;
        public void SetCaption(string caption) => DisplayName = caption;
        public void AddMenuAction(PXAction action) => Menu.Add(action);
    }

    public class PXAction<T> : PXAction where T : class, IBqlTable, new()
    {
        public PXAction(PXGraph graph, string name) : base(graph, name) { }
        internal override Type ItemType => typeof(T);
    }

    public class PXSave<T> : PXAction<T>, ISaveAction where T : class, IBqlTable, new()
    {
        public PXSave(PXGraph graph, string name) : base(graph, name) { }
        internal override IEnumerable Run(PXAdapter adapter) { Graph.Persist(); return adapter.Get(); }
    }

    public class PXCancel<T> : PXAction<T> where T : class, IBqlTable, new()
    {
        public PXCancel(PXGraph graph, string name) : base(graph, name) { }
        internal override IEnumerable Run(PXAdapter adapter) { Graph.Clear(); return adapter.Get(); }
    }

    public class PXDelete<T> : PXAction<T> where T : class, IBqlTable, new()
    {
        public PXDelete(PXGraph graph, string name) : base(graph, name) { }

        internal override IEnumerable Run(PXAdapter adapter)
        {
            var cache = Graph.Caches[typeof(T)];
            if (cache.Current != null && cache.Delete(cache.Current) != null) Graph.Persist();
            return adapter.Get();
        }
    }

    // Long operations run at once, on the caller's thread.
    public static class PXLongOperation
    {
        /// <summary>
        /// Exceptions thrown by the method reach the caller of StartOperation directly, and the key
        /// is ignored.
        /// </summary>
        public static void StartOperation(object key, Action method) => method();
        /// <summary>
        /// The empty body is enough here because StartOperation has already finished before it
        /// returns. In Acumatica this call blocks until the background operation ends.
        /// </summary>
        public static void WaitCompletion(object key) { }
    }
}
