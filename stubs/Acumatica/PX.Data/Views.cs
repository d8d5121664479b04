// Part of the stand-in for Acumatica ERP: views (PXSelect…, PXFilter, PXSetup, processing), results and result sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace PX.Data
{
    public class PXView
    {
        internal readonly Type QueryType, ItemType;
        internal readonly PXSelectBase Owner;
        internal List<(Operand Op, bool Desc)> Sorts;

        internal PXView(PXGraph graph, Type queryType, Type itemType, PXSelectBase owner)
        {
            Graph = graph;
            QueryType = queryType;
            ItemType = itemType;
            Owner = owner;
        }

        public PXGraph Graph { get; }
        public string Name { get; internal set; }
        public PXCache Cache => Graph.Caches[ItemType];
        internal bool InDelegate { get; private set; }
        public object SelectSingle(params object[] parameters) => Results(parameters).FirstOrDefault()?[0];

        // A view's rows: its data delegate's (a graph or extension method named like it), else its BQL's.
        internal List<PXResult> Results(object[] args, bool useDelegate = true)
        {
            var (owner, m) = useDelegate && Name != null && !InDelegate ? Graph.DelegateOf(Name) : (null, null);
            if (m == null) return Owner != null ? Owner.Fetch(args) : Bql(args);
            InDelegate = true;
            try
            {
                var list = new List<PXResult>();
                foreach (var x in PXGraph.Call(m, owner, null) as IEnumerable ?? Array.Empty<object>())
                    if (x is PXResult r) list.Add(r);
                    else if (ItemType.IsInstanceOfType(x)) list.Add(PXResult.Make(new[] { ItemType }, new[] { x }));
                return list;
            }
            finally { InDelegate = false; }
        }

        internal List<PXResult> Bql(object[] args)
        {
            var q = BqlQuery.Of(QueryType);
            return q.Run(Graph, args, Sorts).Select(t => PXResult.Make(q.Tables, t)).ToList();
        }
    }

    public abstract class PXSelectBase
    {
        public PXView View { get; protected set; }
        public PXCache Cache => View.Cache;
        internal abstract object CurrentObject { get; }
        internal virtual List<PXResult> Fetch(object[] args) => View.Bql(args);

        public WebDialogResult Ask(string message, MessageButtons buttons) => Ask(null, message, buttons);

        public WebDialogResult Ask(string header, string message, MessageButtons buttons)
        {
            // Always answers OK without asking anyone and only adds an "[Ask]" trace line, where
            // Acumatica shows the user a dialog and returns the button they pick.
            PXTrace.Lines.Add("[Ask] " + message);
            return WebDialogResult.OK;
        }
    }

    public abstract class PXSelectBase<T> : PXSelectBase where T : class, IBqlTable, new()
    {
        protected PXSelectBase(PXGraph graph) { View = new PXView(graph, GetType(), typeof(T), this); }

        internal override object CurrentObject => Current;

        // The cache's current row; when there is none, the view's first row becomes current.
        public virtual T Current
        {
            get
            {
                if (Cache.Current is T c || View.InDelegate) return Cache.Current as T;
                c = Select().TopFirst;
                if (c != null) Cache.Current = c;
                return c;
            }
            set => Cache.Current = value;
        }

        public PXResultset<T> Select(params object[] args) => new PXResultset<T>(View.Results(args));
        public T SelectSingle(params object[] args) => Select(args).TopFirst;

        // The rows whose field equals the first value; the other values are the view's parameters.
        public PXResultset<T> Search<F>(params object[] values) where F : IBqlField
        {
            var op = BqlQuery.Of(View.QueryType).FieldOp(typeof(F));
            return new PXResultset<T>(View.Results(values.Skip(1).ToArray(), false).Where(r =>
                BqlCompare.Cmp(op(new BqlCtx { Rows = r.Items, Args = Array.Empty<object>(), Graph = View.Graph }), values.FirstOrDefault()) == 0));
        }

        public T Insert(T item) => (T)Cache.Insert(item);
        public T Update(T item) => (T)Cache.Update(item);
        public T Delete(T item) => (T)Cache.Delete(item);
        public void OrderByNew<TOrderBy>() => View.Sorts = BqlQuery.Of(View.QueryType).SortsOf(typeof(TOrderBy));

        protected static PXResultset<T> SelectStatic(PXGraph graph, Type query, object[] args) =>
            new PXResultset<T>(new PXView(graph, query, typeof(T), null).Bql(args));
    }

    public class PXSelect<T> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelect(PXGraph graph) : base(graph) { }
        public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(PXSelect<T>), args);
    }

    public class PXSelect<T, W> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelect(PXGraph graph) : base(graph) { }
        public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(PXSelect<T, W>), args);
    }

    public class PXSelectJoin<T, J, W> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelectJoin(PXGraph graph) : base(graph) { }
        public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(PXSelectJoin<T, J, W>), args);
    }

    public class PXSelectReadonly<T, W> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelectReadonly(PXGraph graph) : base(graph) { }
        public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(PXSelectReadonly<T, W>), args);
    }

    public class PXSelectReadonly2<T, J, W> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelectReadonly2(PXGraph graph) : base(graph) { }
        public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(PXSelectReadonly2<T, J, W>), args);
    }

    // One filter row, inserted with its defaults on first access; never persisted.
    public class PXFilter<T> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXFilter(PXGraph graph) : base(graph) { Cache.NoPersist = true; }

        public override T Current
        {
            get => Cache.Current as T ?? (T)Cache.Insert(Cache.CreateInstance());
            set => Cache.Current = value;
        }

        internal override List<PXResult> Fetch(object[] args) => new List<PXResult> { new PXResult<T>(Current) };
    }

    // The setup row: the first row of T.
    public class PXSetup<T> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSetup(PXGraph graph) : base(graph) { }
        internal override List<PXResult> Fetch(object[] args) => View.Bql(args).Take(1).ToList();
    }

    public class PXProcessingMessage
    {
        public int Index { get; set; }
        public PXErrorLevel Level { get; set; }
        public string Message { get; set; }
        public object Row { get; set; }
        public override string ToString() => $"#{Index} {Level}: {Message}";
    }

    public static class PXProcessing
    {
        public static List<PXProcessingMessage> Messages { get; } = new List<PXProcessingMessage>();
        [ThreadStatic] internal static IList Items;

        internal static void Record(int index, PXErrorLevel level, string message) => Messages.Add(new PXProcessingMessage
        {
            Index = index, Level = level, Message = message, Row = Items != null && index >= 0 && index < Items.Count ? Items[index] : null
        });
    }

    public abstract class PXProcessingBase<T> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public delegate void ProcessListDelegate(List<T> list);
        public delegate void ProcessItemDelegate<TGraph>(TGraph graph, T item) where TGraph : PXGraph, new();
        Action<List<T>> run;
        string selectedField = "Selected";
        readonly PXAction process, processAll;

        protected PXProcessingBase(PXGraph graph) : base(graph)
        {
            graph.Actions["Process"] = process = new ProcessAction(graph, "Process", this, false);
            graph.Actions["ProcessAll"] = processAll = new ProcessAction(graph, "ProcessAll", this, true);
            Cache.AllowInsert = Cache.AllowDelete = false;   // a processing list shows rows; it adds and deletes none
        }

        public void SetProcessDelegate(ProcessListDelegate handler) => run = list => handler(list);

        // The per-item form: one graph for the run, and an item's exception becomes its error.
        public void SetProcessDelegate<TGraph>(ProcessItemDelegate<TGraph> handler) where TGraph : PXGraph, new() => run = list =>
        {
            var graph = PXGraph.CreateInstance<TGraph>();
            for (int i = 0; i < list.Count; i++)
                try { handler(graph, list[i]); }
                catch (Exception e) { SetError(i, e.Message); }
        };

        public void SetProcessCaption(string caption) => process.SetCaption(caption);
        public void SetProcessAllCaption(string caption) => processAll.SetCaption(caption);
        public void SetSelected<F>() where F : IBqlField => selectedField = typeof(F).Name;

        // Runs the process delegate over the view's rows (all of them, or the selected ones).
        internal IEnumerable Process(bool all)
        {
            var rows = View.Results(Array.Empty<object>()).Select(r => r[0] as T).Where(r => r != null).ToList();
            var selected = DacInfo.Of(typeof(T)).Find(selectedField);
            if (!all) rows = rows.Where(r => selected != null && Equals(selected.Get(r), true)).ToList();
            if (run == null) throw new PXException("The processing delegate is not set.");
            var saved = PXProcessing.Items;
            PXProcessing.Items = rows;
            // Runs the delegate right away on the calling thread and returns when it finishes,
            // where Acumatica starts processing as a long-running background operation.
            try { run(rows); }
            finally { PXProcessing.Items = saved; }
            return rows;
        }

        public static void SetInfo(int index, string message) => PXProcessing.Record(index, PXErrorLevel.RowInfo, message);
        public static void SetWarning(int index, string message) => PXProcessing.Record(index, PXErrorLevel.RowWarning, message);
        public static void SetError(int index, string message) => PXProcessing.Record(index, PXErrorLevel.RowError, message);

        sealed class ProcessAction : PXAction<T>
        {
            readonly PXProcessingBase<T> view;
            readonly bool all;
            public ProcessAction(PXGraph graph, string name, PXProcessingBase<T> view, bool all) : base(graph, name) { this.view = view; this.all = all; }
            internal override IEnumerable Run(PXAdapter adapter) => view.Process(all);
        }
    }

    public class PXProcessing<T> : PXProcessingBase<T> where T : class, IBqlTable, new()
    {
        public PXProcessing(PXGraph graph) : base(graph) { }
    }

    public class PXFilteredProcessing<T, TFilter> : PXProcessingBase<T> where T : class, IBqlTable, new() where TFilter : class, IBqlTable, new()
    {
        public PXFilteredProcessing(PXGraph graph) : base(graph) { }
    }

    // A result row: the main table's row and the joined ones (null where a left join found none).
    public class PXResult : IBqlTable
    {
        static readonly Type[] Arities = { typeof(PXResult<>), typeof(PXResult<,>), typeof(PXResult<,,>) };
        internal readonly object[] Items;
        protected PXResult(object[] items) { Items = items; }
        public object this[int i] => i < Items.Length ? Items[i] : null;
        public T GetItem<T>() where T : class => Items.OfType<T>().FirstOrDefault();

        internal static PXResult Make(Type[] tables, object[] items)
        {
            // Only three result arities exist here, so a query over more tables is cut to its
            // first three, where Acumatica's PXResult has generic forms for many more joined
            // tables.
            int n = Math.Min(tables.Length, Arities.Length);
            var t = Arities[n - 1].MakeGenericType(tables.Take(n).ToArray());
            return (PXResult)Activator.CreateInstance(t, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { items }, null);
        }
    }

    public class PXResult<T0> : PXResult where T0 : class, IBqlTable, new()
    {
        public PXResult(T0 i0) : base(new object[] { i0 }) { }
        internal PXResult(object[] items) : base(items) { }
        public static implicit operator T0(PXResult<T0> r) => r?.Items[0] as T0;
    }

    public class PXResult<T0, T1> : PXResult<T0> where T0 : class, IBqlTable, new() where T1 : class, IBqlTable, new()
    {
        public PXResult(T0 i0, T1 i1) : base(new object[] { i0, i1 }) { }
        internal PXResult(object[] items) : base(items) { }
        public static implicit operator T1(PXResult<T0, T1> r) => r?.Items[1] as T1;
    }

    public class PXResult<T0, T1, T2> : PXResult<T0, T1> where T0 : class, IBqlTable, new() where T1 : class, IBqlTable, new() where T2 : class, IBqlTable, new()
    {
        public PXResult(T0 i0, T1 i1, T2 i2) : base(new object[] { i0, i1, i2 }) { }
        internal PXResult(object[] items) : base(items) { }
        public static implicit operator T2(PXResult<T0, T1, T2> r) => r?.Items[2] as T2;
    }

    // The rows of a select; converts to its first row, and is queryable (LINQ) over its results.
    public class PXResultset<T0> : IQueryable<PXResult<T0>> where T0 : class, IBqlTable, new()
    {
        readonly List<PXResult<T0>> rows = new List<PXResult<T0>>();
        IQueryable<PXResult<T0>> query;

        public PXResultset() { }

        internal PXResultset(IEnumerable<PXResult> results)
        {
            foreach (var r in results)
                if (r is PXResult<T0> t) rows.Add(t);
                else if (r[0] is T0 item) rows.Add(new PXResult<T0>(item));
        }

        IQueryable<PXResult<T0>> Query => query ??= rows.AsQueryable();
        public int Count => rows.Count;
        public PXResult<T0> this[int index] => rows[index];
        public void Add(PXResult<T0> result) => rows.Add(result);
        public IEnumerable<T0> FirstTableItems => rows.Select(r => (T0)r).ToList();
        public T0 TopFirst => rows.Count > 0 ? (T0)rows[0] : null;
        public static implicit operator T0(PXResultset<T0> set) => set?.TopFirst;
        public IEnumerator<PXResult<T0>> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => rows.GetEnumerator();
        public Type ElementType => typeof(PXResult<T0>);
        public Expression Expression => Query.Expression;
        public IQueryProvider Provider => Query.Provider;
    }

    public static class PXResultExtensions
    {
        public static IEnumerable<T> RowCast<T>(this IEnumerable source) where T : class
        {
            foreach (var x in source)
                if ((x is PXResult r ? r.GetItem<T>() : x as T) is T item) yield return item;
        }
    }
}
