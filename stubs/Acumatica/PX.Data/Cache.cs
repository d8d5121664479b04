// Part of the stand-in for Acumatica ERP: caches (rows with their status over the database), DAC extensions, events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PX.Data
{
    public enum PXEntryStatus { Notchanged, Updated, Inserted, Deleted, InsertedDeleted, Held }
    public enum PXDBOperation { Select, Update, Insert, Delete }
    public enum PXTranStatus { Open, Completed, Aborted }
    public enum PXErrorLevel { Undefined, Warning, Error, RowInfo, RowWarning, RowError }

    public abstract class PXCacheExtension
    {
        internal object Row;
    }

    public abstract class PXCacheExtension<T> : PXCacheExtension where T : class, IBqlTable { }

    // The extensions of a row object live as long as the row.
    public static class PXCacheEx
    {
        static readonly ConditionalWeakTable<object, Dictionary<Type, PXCacheExtension>> Store = new ConditionalWeakTable<object, Dictionary<Type, PXCacheExtension>>();

        public static T GetExtension<T>(this IBqlTable item) where T : PXCacheExtension => (T)Ext(item, typeof(T));

        internal static object Ext(object row, Type ext)
        {
            if (row is PXResult r) row = r[0];
            if (row == null) return null;
            var d = Store.GetOrCreateValue(row);
            lock (d)
            {
                if (!d.TryGetValue(ext, out var e))
                {
                    d[ext] = e = (PXCacheExtension)Activator.CreateInstance(ext);
                    e.Row = row;
                }
                return e;
            }
        }
    }

    internal sealed class CacheEntry
    {
        public object Row;
        public PXEntryStatus Status;
        public Dictionary<string, object> Db;
        public object[] Orig;
    }

    public abstract class PXCache
    {
        internal readonly DacInfo Info;
        internal readonly List<CacheEntry> Entries = new List<CacheEntry>();
        internal readonly List<(object Row, string Field, PXSetPropertyException Error)> Errors = new List<(object, string, PXSetPropertyException)>();
        internal readonly Dictionary<string, (bool Visible, bool Enabled, string DisplayName)> UI = new Dictionary<string, (bool, bool, string)>(StringComparer.OrdinalIgnoreCase);
        internal bool NoPersist;
        internal object Defaulting;
        readonly HashSet<CacheEntry> updating = new HashSet<CacheEntry>();
        bool dirty;

        protected PXCache(PXGraph graph, Type dac) { Graph = graph; Info = DacInfo.Of(dac); }

        public PXGraph Graph { get; }
        public object Current { get; set; }
        public bool AllowInsert { get; set; } = true;
        public bool AllowUpdate { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public Type GetItemType() => Info.Type;
        public List<string> Keys => Info.Keys.Select(k => k.Name).ToList();
        public List<string> Fields => Info.Fields.Select(f => f.Name).Distinct().ToList();
        public object CreateInstance() => Activator.CreateInstance(Info.Type);

        public bool IsDirty
        {
            get => dirty || !NoPersist && Info.HasDB && Entries.Any(e => e.Status == PXEntryStatus.Inserted || e.Status == PXEntryStatus.Updated || e.Status == PXEntryStatus.Deleted);
            set => dirty = value;
        }

        public IEnumerable Cached => Live().Select(e => e.Row).ToList();
        IEnumerable<CacheEntry> Live() => Entries.Where(e => e.Status != PXEntryStatus.Deleted && e.Status != PXEntryStatus.InsertedDeleted).ToList();

        // The rows a read sees: the database rows (as the cache's instances, changes applied) and the new ones.
        internal IEnumerable<object> Rows()
        {
            var result = new List<object>();
            if (Info.HasDB)
                foreach (var d in PXDatabase.Table(Info.Type).ToList())
                {
                    var e = FromDb(d);
                    if (e.Status != PXEntryStatus.Deleted) result.Add(e.Row);
                }
            result.AddRange(Live().Where(e => e.Db == null).Select(e => e.Row));
            return result;
        }

        CacheEntry FromDb(Dictionary<string, object> d)
        {
            var e = Entries.FirstOrDefault(x => ReferenceEquals(x.Db, d));
            if (e != null) return e;
            e = new CacheEntry { Row = Info.NewRow(d), Db = d };
            Entries.Add(e);
            Graph.Raise(this, "RowSelecting", e.Row, null, new PXRowSelectingEventArgs(e.Row));
            e.Orig = Info.Values(e.Row);
            return e;
        }

        CacheEntry Find(object row, bool fromDb = true)
        {
            if (row is PXCacheExtension x) row = x.Row;
            if (row == null) return null;
            var e = Entries.FirstOrDefault(z => ReferenceEquals(z.Row, row));
            if (e != null || Info.Keys.Length == 0 && !fromDb) return e;
            e = Entries.LastOrDefault(z => z.Status != PXEntryStatus.InsertedDeleted && Info.SameKeys(row, k => k.Get(z.Row)));
            if (e != null || !fromDb || !Info.HasDB) return e;
            var d = PXDatabase.Table(Info.Type).FirstOrDefault(r => Info.SameKeys(row, k => r.TryGetValue(k.Name, out var v) ? DacField.Conv(v, k.ValueType) : null));
            return d == null ? null : FromDb(d);
        }

        object Copy(object[] values)
        {
            var row = CreateInstance();
            for (int i = 0; i < Info.Fields.Length; i++) Info.Fields[i].Set(row, values[i]);
            return row;
        }

        // The cache's instance of the row with the same keys (read from the database if need be).
        public object Locate(object row) => Find(row) is CacheEntry e && e.Status != PXEntryStatus.Deleted && e.Status != PXEntryStatus.InsertedDeleted ? e.Row : null;
        public PXEntryStatus GetStatus(object row) => Find(row, false)?.Status ?? PXEntryStatus.Notchanged;

        public void SetStatus(object row, PXEntryStatus status)
        {
            var e = Find(row, false) ?? (Info.Keys.Length > 0 ? Find(row) : null);
            if (e == null) Entries.Add(e = new CacheEntry { Row = row, Orig = Info.Values(row) });
            e.Row = row;
            e.Status = status;
        }

        public object Insert(object row)
        {
            if (row is PXCacheExtension x) row = x.Row;
            Defaulting = row;
            try
            {
                // Defaults are taken straight from PXDefault without raising FieldDefaulting,
                // which Acumatica raises for each field on insert.
                foreach (var f in Info.Fields.Where(f => f.Get(row) == null)) f.Set(row, DefaultOf(f));
            }
            finally { Defaulting = null; }
            // The stub assigns the highest identity seen plus one at insert (rows 3 and 7 give 8),
            // whereas Acumatica gives a negative temporary value until the row is persisted.
            if (Info.Identity != null && !(Convert.ToInt64(Info.Identity.Get(row) ?? 0L) > 0))
                Info.Identity.Set(row, Rows().Select(r => Convert.ToInt64(Info.Identity.Get(r) ?? 0L)).DefaultIfEmpty(0L).Max() + 1);
            // Every event raised here carries ExternalCall false, whereas Acumatica sets it true
            // for changes coming from the UI.
            var ing = new PXRowInsertingEventArgs(row, false);
            Graph.Raise(this, "RowInserting", row, null, ing);
            if (ing.Cancel) return null;
            if (Info.Keys.Length > 0 && Find(row) is CacheEntry dup && dup.Status != PXEntryStatus.Deleted && !ReferenceEquals(dup.Row, row)) return null;
            var e = new CacheEntry { Row = row, Status = PXEntryStatus.Inserted };
            Entries.Add(e);
            Graph.Raise(this, "RowInserted", row, null, new PXRowInsertedEventArgs(row, false));
            e.Orig = Info.Values(row);
            Current = row;
            return row;
        }

        object DefaultOf(DacField f)
        {
            var d = f.Default;
            if (d == null) return null;
            if (d.SourceType == null) return d.Constant;
            if (typeof(IBqlField).IsAssignableFrom(d.SourceType)) return Graph.CurrentValue(d.SourceType);
            var q = BqlQuery.Of(d.SourceType);
            var first = q.Run(Graph, null).FirstOrDefault();
            return first == null || q.SearchField == null ? null : q.SearchField(new BqlCtx { Rows = first, Args = Array.Empty<object>(), Graph = Graph });
        }

        /// <summary>
        /// No RowUpdating or FieldVerifying is raised here, unlike Acumatica, where a RowUpdating
        /// handler can cancel the update.
        /// </summary>
        public object Update(object row)
        {
            if (row is PXCacheExtension x) row = x.Row;
            var e = Find(row);
            if (e == null) return Insert(row);
            var old = e.Orig ?? Info.Values(e.Row);
            if (!ReferenceEquals(e.Row, row))
                foreach (var f in Info.Fields) f.Set(e.Row, f.Get(row));
            var oldRow = Copy(old);
            for (int i = 0; i < Info.Fields.Length; i++)
                if (!Equals(old[i], Info.Fields[i].Get(e.Row)))
                    Graph.Raise(this, "FieldUpdated", e.Row, Info.Fields[i].Name, new PXFieldUpdatedEventArgs(e.Row, old[i], false));
            if (e.Status == PXEntryStatus.Notchanged || e.Status == PXEntryStatus.Held) e.Status = PXEntryStatus.Updated;
            e.Orig = Info.Values(e.Row);
            if (updating.Add(e))
                try { Graph.Raise(this, "RowUpdated", e.Row, null, new PXRowUpdatedEventArgs(e.Row, oldRow, false)); }
                finally { updating.Remove(e); }
            e.Orig = Info.Values(e.Row);
            Current = e.Row;
            return e.Row;
        }

        public object Delete(object row)
        {
            var e = Find(row);
            if (e == null) return null;
            var ing = new PXRowDeletingEventArgs(e.Row, false);
            Graph.Raise(this, "RowDeleting", e.Row, null, ing);
            if (ing.Cancel) return null;
            e.Status = e.Status == PXEntryStatus.Inserted || e.Db == null ? PXEntryStatus.InsertedDeleted : PXEntryStatus.Deleted;
            Graph.Raise(this, "RowDeleted", e.Row, null, new PXRowDeletedEventArgs(e.Row, false));
            if (ReferenceEquals(Current, e.Row)) Current = null;
            return e.Row;
        }

        DacField Field(string name) => Info.Find(name) ?? throw new PXException("{0} has no field {1}.", Info.Type.Name, name);
        public object GetValue(object row, string fieldName) => Field(fieldName).Get(row);
        public void SetValue(object row, string fieldName, object value) => Field(fieldName).Set(row, value);
        public void SetValueExt<F>(object row, object value) where F : IBqlField => SetValueExt(row, typeof(F).Name, value);

        public void SetValueExt(object row, string fieldName, object value)
        {
            var f = Field(fieldName);
            var old = f.Get(row);
            var upd = new PXFieldUpdatingEventArgs(row, old, value);
            Graph.Raise(this, "FieldUpdating", row, f.Name, upd);
            var ver = new PXFieldVerifyingEventArgs(row, upd.NewValue, false);
            Graph.Raise(this, "FieldVerifying", row, f.Name, ver);
            if (upd.Cancel || ver.Cancel) return;
            f.Set(row, ver.NewValue);
            Graph.Raise(this, "FieldUpdated", row, f.Name, new PXFieldUpdatedEventArgs(row, old, false));
            var e = Find(row, false);
            if (e == null || Equals(old, f.Get(row))) return;
            if (e.Status == PXEntryStatus.Notchanged) e.Status = PXEntryStatus.Updated;
            if (e.Orig != null) e.Orig[Array.IndexOf(Info.Fields, f)] = f.Get(row);
        }

        public void RaiseRowSelected(object row) => Graph.Raise(this, "RowSelected", row, null, new PXRowSelectedEventArgs(row));
        public bool RaiseExceptionHandling<F>(object row, object newValue, Exception ex) where F : IBqlField => RaiseExceptionHandling(typeof(F).Name, row, newValue, ex);

        /// <summary>
        /// The message is only recorded; Acumatica also raises ExceptionHandling handlers, which
        /// this stub never calls.
        /// </summary>
        internal bool RaiseExceptionHandling(string fieldName, object row, object newValue, Exception ex)
        {
            Errors.RemoveAll(x => ReferenceEquals(x.Row, row) && string.Equals(x.Field, fieldName, StringComparison.OrdinalIgnoreCase));
            if (ex != null) Errors.Add((row, fieldName, ex as PXSetPropertyException ?? new PXSetPropertyException(ex.Message, PXErrorLevel.Error)));
            return ex != null;
        }

        public void Clear()
        {
            Entries.Clear();
            Errors.Clear();
            Current = null;
            dirty = false;
        }

        // Writes the inserted, updated and deleted rows to the database, raising RowPersisting/RowPersisted.
        internal void PersistRows()
        {
            dirty = false;
            if (NoPersist || !Info.HasDB) return;
            var todo = Entries.Where(e => e.Status == PXEntryStatus.Inserted || e.Status == PXEntryStatus.Updated || e.Status == PXEntryStatus.Deleted).ToList();
            var table = PXDatabase.Table(Info.Type, todo.Count > 0);
            foreach (var e in todo)
            {
                var op = e.Status == PXEntryStatus.Inserted ? PXDBOperation.Insert : e.Status == PXEntryStatus.Updated ? PXDBOperation.Update : PXDBOperation.Delete;
                var ing = new PXRowPersistingEventArgs(op, e.Row);
                Graph.Raise(this, "RowPersisting", e.Row, null, ing);
                if (ing.Cancel) continue;
                foreach (var f in Info.Fields)
                    if (f.Attrs.Any(a => a is PXDBLastModifiedDateTimeAttribute || a is PXDBCreatedDateTimeAttribute && op == PXDBOperation.Insert)) f.Set(e.Row, DateTime.Now);
                if (op == PXDBOperation.Delete)
                {
                    table.Remove(e.Db);
                    Entries.Remove(e);
                }
                else
                {
                    if (e.Db == null) table.Add(e.Db = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
                    Info.Write(e.Row, e.Db);
                    e.Status = PXEntryStatus.Notchanged;
                    e.Orig = Info.Values(e.Row);
                }
                Graph.Raise(this, "RowPersisted", e.Row, null, new PXRowPersistedEventArgs(e.Row, op, PXTranStatus.Completed, null));
            }
            Entries.RemoveAll(e => e.Status == PXEntryStatus.InsertedDeleted);
            if (todo.Count > 0) PXDatabase.Changed(Info.Type);
        }
    }

    public class PXCache<T> : PXCache where T : class, IBqlTable, new()
    {
        public PXCache(PXGraph graph) : base(graph, typeof(T)) { }
        public static TExt GetExtension<TExt>(T item) where TExt : PXCacheExtension => item.GetExtension<TExt>();
    }

    public class PXRowSelectingEventArgs : EventArgs { public PXRowSelectingEventArgs(object row) { Row = row; } public object Row { get; } public bool IsReadOnly { get; set; } }
    public class PXRowSelectedEventArgs : EventArgs { public PXRowSelectedEventArgs(object row) { Row = row; } public object Row { get; } }
    public class PXRowInsertingEventArgs : EventArgs
    {
        public PXRowInsertingEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; }
        public object Row { get; } public bool ExternalCall { get; } public bool Cancel { get; set; }
    }
    public class PXRowInsertedEventArgs : EventArgs
    {
        public PXRowInsertedEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; }
        public object Row { get; } public bool ExternalCall { get; }
    }
    public class PXRowUpdatedEventArgs : EventArgs
    {
        public PXRowUpdatedEventArgs(object row, object oldRow, bool externalCall) { Row = row; OldRow = oldRow; ExternalCall = externalCall; }
        public object Row { get; } public object OldRow { get; } public bool ExternalCall { get; }
    }
    public class PXRowDeletingEventArgs : EventArgs
    {
        public PXRowDeletingEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; }
        public object Row { get; } public bool ExternalCall { get; } public bool Cancel { get; set; }
    }
    public class PXRowDeletedEventArgs : EventArgs
    {
        public PXRowDeletedEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; }
        public object Row { get; } public bool ExternalCall { get; }
    }
    public class PXRowPersistingEventArgs : EventArgs
    {
        public PXRowPersistingEventArgs(PXDBOperation operation, object row) { Operation = operation; Row = row; }
        public object Row { get; } public PXDBOperation Operation { get; } public bool Cancel { get; set; }
    }
    public class PXRowPersistedEventArgs : EventArgs
    {
        public PXRowPersistedEventArgs(object row, PXDBOperation operation, PXTranStatus tranStatus, Exception exception) { Row = row; Operation = operation; TranStatus = tranStatus; Exception = exception; }
        public object Row { get; } public PXDBOperation Operation { get; } public PXTranStatus TranStatus { get; } public Exception Exception { get; }
    }
    public class PXFieldUpdatingEventArgs : EventArgs
    {
        public PXFieldUpdatingEventArgs(object row, object oldValue, object newValue) { Row = row; OldValue = oldValue; NewValue = newValue; }
        public object Row { get; } public object OldValue { get; } public object NewValue { get; set; } public bool Cancel { get; set; }
    }
    public class PXFieldVerifyingEventArgs : EventArgs
    {
        public PXFieldVerifyingEventArgs(object row, object newValue, bool externalCall) { Row = row; NewValue = newValue; ExternalCall = externalCall; }
        public object Row { get; } public object NewValue { get; set; } public bool ExternalCall { get; } public bool Cancel { get; set; }
    }
    public class PXFieldUpdatedEventArgs : EventArgs
    {
        public PXFieldUpdatedEventArgs(object row, object oldValue, bool externalCall) { Row = row; OldValue = oldValue; ExternalCall = externalCall; }
        public object Row { get; } public object OldValue { get; } public bool ExternalCall { get; }
    }

    public delegate void PXRowDeleting(PXCache sender, PXRowDeletingEventArgs e);

    // The typed event handler arguments: _(Events.RowUpdated<ARTran> e), _(Events.FieldUpdated<ARTran, ARTran.qty> e).
    public class Events
    {
        internal interface IEventInit { void Init(PXCache cache, object args); }

        public abstract class Event<TArgs> : IEventInit
        {
            PXCache cache;
            TArgs args;
            public PXCache Cache => cache;
            public TArgs Args => args;
            void IEventInit.Init(PXCache c, object a) { cache = c; args = (TArgs)a; }
        }

        public class RowSelecting<TRow> : Event<PXRowSelectingEventArgs> where TRow : class, IBqlTable { public TRow Row => (TRow)Args.Row; }
        public class RowSelected<TRow> : Event<PXRowSelectedEventArgs> where TRow : class, IBqlTable { public TRow Row => (TRow)Args.Row; }
        public class RowInserting<TRow> : Event<PXRowInsertingEventArgs> where TRow : class, IBqlTable
        {
            public TRow Row => (TRow)Args.Row; public bool ExternalCall => Args.ExternalCall; public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class RowInserted<TRow> : Event<PXRowInsertedEventArgs> where TRow : class, IBqlTable { public TRow Row => (TRow)Args.Row; public bool ExternalCall => Args.ExternalCall; }
        public class RowUpdated<TRow> : Event<PXRowUpdatedEventArgs> where TRow : class, IBqlTable
        {
            public TRow Row => (TRow)Args.Row; public TRow OldRow => (TRow)Args.OldRow; public bool ExternalCall => Args.ExternalCall;
        }
        public class RowDeleting<TRow> : Event<PXRowDeletingEventArgs> where TRow : class, IBqlTable
        {
            public TRow Row => (TRow)Args.Row; public bool ExternalCall => Args.ExternalCall; public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class RowDeleted<TRow> : Event<PXRowDeletedEventArgs> where TRow : class, IBqlTable { public TRow Row => (TRow)Args.Row; public bool ExternalCall => Args.ExternalCall; }
        public class RowPersisting<TRow> : Event<PXRowPersistingEventArgs> where TRow : class, IBqlTable
        {
            public TRow Row => (TRow)Args.Row; public PXDBOperation Operation => Args.Operation; public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class FieldUpdated<TRow, TField> : Event<PXFieldUpdatedEventArgs> where TRow : class, IBqlTable where TField : IBqlField
        {
            public TRow Row => (TRow)Args.Row; public object OldValue => Args.OldValue; public object NewValue => Cache.GetValue(Args.Row, typeof(TField).Name);
            public bool ExternalCall => Args.ExternalCall;
        }
    }
}
