// Part of the stand-in for Acumatica ERP: DAC metadata, the in-memory database with its JSON file, and the slots.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using PX.Common;

namespace PX.Data
{
    // One field of a DAC: a property of the DAC or of one of its extensions.
    internal sealed class DacField
    {
        static readonly ConcurrentDictionary<Type, DacField> ByClass = new ConcurrentDictionary<Type, DacField>();
        public string Name;
        public PropertyInfo Prop;
        public Type ExtType, Dac, ValueType;
        public bool IsKey, IsIdentity, IsDB;
        public PXDefaultAttribute Default;
        public Attribute[] Attrs;

        public DacField(PropertyInfo p, Type ext)
        {
            Prop = p;
            Name = p.Name;
            ExtType = ext;
            ValueType = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            Attrs = Attribute.GetCustomAttributes(p, true);
            IsKey = Attrs.OfType<PXFieldAttribute>().Any(a => a.IsKey);
            IsDB = Attrs.OfType<PXDBFieldAttribute>().Any();
            IsIdentity = Attrs.OfType<PXDBIdentityAttribute>().Any();
            Default = Attrs.OfType<PXDefaultAttribute>().FirstOrDefault();
        }

        // A row of another DAC type (a base DAC's instance) has no value for a derived DAC's field.
        object Owner(object row) => ExtType != null ? PXCacheEx.Ext(row, ExtType) : Prop.DeclaringType.IsInstanceOfType(row) ? row : null;
        public object Get(object row) => Owner(row) is object o ? Prop.GetValue(o) : null;
        public void Set(object row, object v) { if (Owner(row) is object o) Prop.SetValue(o, Conv(v, ValueType)); }

        public static object Conv(object v, Type t)
        {
            if (v is JToken j) v = j.Type == JTokenType.Null ? null : j.ToObject(t);
            if (v == null || t.IsInstanceOfType(v)) return v;
            if (t == typeof(Guid)) return Guid.Parse(v.ToString());
            if (t == typeof(string)) return Convert.ToString(v, CultureInfo.InvariantCulture);
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        // The field a BQL field class names: the property of its DAC (or extension) with the same name.
        public static DacField Of(Type fieldClass) => ByClass.GetOrAdd(fieldClass, f =>
        {
            var owner = f.DeclaringType ?? throw new PXException("BQL: {0} is not nested in a DAC.", f.Name);
            var ext = typeof(PXCacheExtension).IsAssignableFrom(owner) ? owner : null;
            var p = owner.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => string.Equals(x.Name, f.Name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.DeclaringType == owner ? 0 : 1).FirstOrDefault()
                ?? throw new PXException("BQL: {0} has no property {1}.", owner.Name, f.Name);
            return new DacField(p, ext) { Dac = ext == null ? owner : DacInfo.ExtBase(ext) };
        });
    }

    internal sealed class DacInfo
    {
        static readonly ConcurrentDictionary<Type, DacInfo> All = new ConcurrentDictionary<Type, DacInfo>();
        static Type[] scanned;
        public Type Type;
        public DacField[] Fields, Keys;
        public DacField Identity;
        public bool HasDB;

        // Built once per DAC, again when more assemblies (with more extensions) are loaded.
        public static DacInfo Of(Type t)
        {
            var types = Types.All();
            if (types != scanned) { All.Clear(); scanned = types; }
            return All.GetOrAdd(t, x => new DacInfo(x));
        }

        DacInfo(Type t)
        {
            Type = t;
            var fields = Props(t).Select(p => new DacField(p, null) { Dac = t }).ToList();
            foreach (var ext in scanned.Where(e => typeof(PXCacheExtension).IsAssignableFrom(e) && !e.IsAbstract && !e.ContainsGenericParameters
                && ExtBase(e)?.IsAssignableFrom(t) == true))
                fields.AddRange(Props(ext).Select(p => new DacField(p, ext) { Dac = t }));
            Fields = fields.ToArray();
            Identity = Fields.FirstOrDefault(f => f.IsIdentity);
            Keys = Fields.Where(f => f.IsKey).ToArray();
            if (Keys.Length == 0 && Identity != null) Keys = new[] { Identity };
            HasDB = Fields.Any(f => f.IsDB);
        }

        static IEnumerable<PropertyInfo> Props(Type t) => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
            .GroupBy(p => p.Name).Select(g => g.OrderBy(p => p.DeclaringType == t ? 0 : 1).First());

        public static Type ExtBase(Type ext)
        {
            for (var x = ext; x != null; x = x.BaseType)
                if (x.IsGenericType && x.GetGenericTypeDefinition() == typeof(PXCacheExtension<>)) return x.GetGenericArguments()[0];
            return null;
        }

        public DacField Find(string name) => Fields.LastOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

        public object[] Values(object row) => Fields.Select(f => f.Get(row)).ToArray();

        public object NewRow(Dictionary<string, object> d)
        {
            var row = Activator.CreateInstance(Type);
            foreach (var f in Fields)
                if (f.IsDB && d.TryGetValue(f.Name, out var v)) f.Set(row, v);
            return row;
        }

        public void Write(object row, Dictionary<string, object> d)
        {
            foreach (var f in Fields.Where(f => f.IsDB)) d[f.Name] = f.Get(row);
        }

        public bool SameKeys(object row, Func<DacField, object> other) =>
            Keys.All(k => BqlCompare.Cmp(k.Get(row), other(k)) == 0);
    }

    // Every type of the loaded assemblies (and of the ones the program references), for extensions.
    internal static class Types
    {
        static Type[] all;
        static int seen;
        static readonly HashSet<Assembly> Registered = new HashSet<Assembly>();

        public static void Register(Assembly a) { lock (Registered) { Registered.Add(a); all = null; } }

        public static Type[] All()
        {
            lock (Registered)
            {
                Assembly[] Ours() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !Framework(a.GetName().Name)).ToArray();
                var asms = Ours();
                if (all != null && asms.Length == seen) return all;
                var done = new HashSet<string>();
                foreach (var a in asms) LoadReferences(a, done);
                asms = Ours();
                seen = asms.Length;
                all = asms.Concat(Registered).Distinct().SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                }).ToArray();
                return all;
            }
        }

        static bool Framework(string name) => name.StartsWith("System") || name.StartsWith("Microsoft") || name == "netstandard" || name == "mscorlib";

        // Loads the (non-framework) assemblies the loaded ones reference, so that their extensions are seen.
        static void LoadReferences(Assembly a, HashSet<string> done)
        {
            foreach (var r in a.GetReferencedAssemblies())
            {
                if (Framework(r.Name) || !done.Add(r.Name)) continue;
                try { LoadReferences(Assembly.Load(r), done); } catch (IOException) { } catch (BadImageFormatException) { }
            }
        }
    }

    public enum PXDbType { Char, NChar, VarChar, NVarChar, Text, NText, Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Money, Float, Real, DateTime, SmallDateTime, UniqueIdentifier, Binary, VarBinary, Timestamp }
    public enum PXComp { EQ, NE, GT, GE, LT, LE, ISNULL, ISNOTNULL }

    public abstract class PXDataFieldParam
    {
        protected PXDataFieldParam(string column, object value, PXComp comp) { Column = column; Value = value; Comp = comp; }
        public string Column { get; }
        public object Value { get; }
        public PXComp Comp { get; }

        internal bool Matches(object v) => Comp switch
        {
            PXComp.ISNULL => v == null,
            PXComp.ISNOTNULL => v != null,
            PXComp.EQ => BqlCompare.Cmp(v, Value) == 0,
            PXComp.NE => BqlCompare.Cmp(v, Value) is int x && x != 0,
            PXComp.GT => BqlCompare.Cmp(v, Value) > 0,
            PXComp.GE => BqlCompare.Cmp(v, Value) >= 0,
            PXComp.LT => BqlCompare.Cmp(v, Value) < 0,
            _ => BqlCompare.Cmp(v, Value) <= 0,
        };
    }

    public class PXDataFieldAssign : PXDataFieldParam
    {
        public PXDataFieldAssign(string column, object value) : base(column, value, PXComp.EQ) { }
        /// <summary>
        /// This stub ignores the type and size and keeps only the column and value. In Acumatica
        /// they set the SQL parameter's type and length.
        /// </summary>
        public PXDataFieldAssign(string column, PXDbType type, int? size, object value) : base(column, value, PXComp.EQ) { }
    }

    public class PXDataFieldAssign<F> : PXDataFieldAssign where F : IBqlField
    {
        public PXDataFieldAssign(object value) : base(DacField.Of(typeof(F)).Name, value) { }
        public PXDataFieldAssign(PXDbType type, int? size, object value) : base(DacField.Of(typeof(F)).Name, value) { }
    }

    public class PXDataFieldRestrict : PXDataFieldParam
    {
        public PXDataFieldRestrict(string column, object value) : base(column, value, PXComp.EQ) { }
        /// <summary>
        /// As with assignments, this stub drops the type and size and keeps only the column, value
        /// and comparison.
        /// </summary>
        public PXDataFieldRestrict(string column, PXDbType type, int? size, object value, PXComp comp = PXComp.EQ) : base(column, value, comp) { }
    }

    public class PXDataFieldRestrict<F> : PXDataFieldRestrict where F : IBqlField
    {
        public PXDataFieldRestrict(object value) : base(DacField.Of(typeof(F)).Name, value) { }
        public PXDataFieldRestrict(PXDbType type, int? size, object value, PXComp comp = PXComp.EQ) : base(DacField.Of(typeof(F)).Name, type, size, value, comp) { }
    }

    // The database: one table per DAC (keyed by its class name), rows as field name -> value.
    public static class PXDatabase
    {
        static readonly Dictionary<string, List<Dictionary<string, object>>> Tables = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, long> Versions = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, (object Slot, long[] Versions)> Slots = new Dictionary<string, (object, long[])>();

        public static string[] Companies { get; set; } = { "Company" };

        // A table; reading one that does not exist gives no rows and does not create it.
        internal static List<Dictionary<string, object>> Table(Type dac, bool create = false)
        {
            if (!Tables.TryGetValue(dac.Name, out var t))
            {
                t = new List<Dictionary<string, object>>();
                if (create) Tables[dac.Name] = t;
            }
            return t;
        }

        internal static void Changed(Type dac) => Versions[dac.Name] = Version(dac.Name) + 1;
        static long Version(string table) => Versions.TryGetValue(table, out var v) ? v : 0;

        public static void Reset()
        {
            Tables.Clear();
            Slots.Clear();
        }

        public static void LoadJson(string json)
        {
            Reset();
            foreach (var table in JObject.Parse(json).Properties())
                Tables[table.Name] = table.Value.Children<JObject>()
                    .Select(r => r.Properties().ToDictionary(p => p.Name, p => (object)p.Value, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        public static string SaveJson() => new JObject(Tables.Select(t => new JProperty(t.Key,
            new JArray(t.Value.Select(r => new JObject(r.Select(f => new JProperty(f.Key, f.Value == null ? JValue.CreateNull() : JToken.FromObject(f.Value))))))))).ToString();

        public static void Load(string jsonPath) => LoadJson(File.ReadAllText(jsonPath));
        public static void Save(string jsonPath) => File.WriteAllText(jsonPath, SaveJson());

        public static IEnumerable<T> Select<T>() where T : class, IBqlTable, new()
        {
            var info = DacInfo.Of(typeof(T));
            return Table(typeof(T)).ToList().Select(d => (T)info.NewRow(d));
        }

        /// <summary>
        /// Update changes the in-memory rows of the table and sends nothing to a database, unlike
        /// Acumatica, which runs an SQL UPDATE. A row without a restricted column is tested as if
        /// that column held null.
        /// </summary>
        public static bool Update<T>(params PXDataFieldParam[] pars) where T : class, IBqlTable, new()
        {
            var rows = Table(typeof(T)).Where(r => pars.OfType<PXDataFieldRestrict>().All(p => p.Matches(Value(r, p.Column)))).ToList();
            foreach (var r in rows)
                foreach (var p in pars.OfType<PXDataFieldAssign>()) r[p.Column] = p.Value;
            if (rows.Count > 0) Changed(typeof(T));
            return rows.Count > 0;
        }

        static object Value(Dictionary<string, object> r, string column) =>
            r.TryGetValue(column, out var v) ? (v is JToken j ? (j.Type == JTokenType.Null ? null : ((JValue)j).Value) : v) : null;

        // A slot is built once (Prefetch) and rebuilt after any of its tables changes.
        public static T GetSlot<T>(string key, params Type[] tables) where T : class, IPrefetchable, new()
        {
            var versions = tables.Select(t => Version(t.Name)).ToArray();
            if (Slots.TryGetValue(key, out var s) && s.Versions.SequenceEqual(versions) && s.Slot is T slot) return slot;
            slot = new T();
            slot.Prefetch();
            Slots[key] = (slot, versions);
            return slot;
        }
    }

    public static class PXAccess
    {
        /// <summary>
        /// This stub gives the first name in Companies whatever the login. Acumatica gives the
        /// company the current user is signed in to.
        /// </summary>
        public static string GetCompanyName() => PXDatabase.Companies.FirstOrDefault();
        public static string GetUserName() => PXLoginScope.UserName;
    }
}

namespace PX.Data.Update
{
    public static class PXInstanceHelper
    {
        /// <summary>
        /// This stub has a settable property with a fixed starting value. In Acumatica the current
        /// company comes from the login context.
        /// </summary>
        public static int CurrentCompany { get; set; } = 2;
        public static string InstanceID { get; set; } = "acumatica-stand-in";
    }
}
