// Part of the stand-in for Acumatica ERP: DAC, view and action attributes; they carry their arguments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    public enum PXPersistingCheck { Null, NullOrBlank, Nothing }
    public enum PXUIVisibility { Undefined, Invisible, Visible, SelectorVisible, Dynamic, Service }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public abstract class PXEventSubscriberAttribute : Attribute { }

    // Field types: IsKey marks the key; the PXDB* ones are stored in the database.
    public abstract class PXFieldAttribute : PXEventSubscriberAttribute
    {
        public bool IsKey { get; set; }
        public bool IsUnicode { get; set; }
        public bool IsFixed { get; set; }
        public string InputMask { get; set; }
        public string DisplayMask { get; set; }
    }

    public abstract class PXDBFieldAttribute : PXFieldAttribute { }

    /// <summary>
    /// The length argument is dropped in this stub, whereas Acumatica uses it as the field's
    /// maximum length; PXDBStringAttribute does the same.
    /// </summary>
    public class PXStringAttribute : PXFieldAttribute { public PXStringAttribute() { } public PXStringAttribute(int length) { } }
    public class PXIntAttribute : PXFieldAttribute { }
    public class PXBoolAttribute : PXFieldAttribute { }
    public class PXDateAttribute : PXFieldAttribute { }
    /// <summary>
    /// The precision is dropped here; Acumatica uses it as the field's number of decimal places.
    /// </summary>
    public class PXDecimalAttribute : PXFieldAttribute { public PXDecimalAttribute() { } public PXDecimalAttribute(int precision) { } }
    public class PXDBStringAttribute : PXDBFieldAttribute { public PXDBStringAttribute() { } public PXDBStringAttribute(int length) { } }
    public class PXDBCryptStringAttribute : PXDBStringAttribute { public PXDBCryptStringAttribute(int length) : base(length) { } public bool IsViewDecrypted { get; set; } }
    public class PXDBIntAttribute : PXDBFieldAttribute { }
    public class PXDBBoolAttribute : PXDBFieldAttribute { }
    public class PXDBDateAttribute : PXDBFieldAttribute { }
    public class PXDBDecimalAttribute : PXDBFieldAttribute { public PXDBDecimalAttribute() { } public PXDBDecimalAttribute(int precision) { } }
    /// <summary>
    /// keyGenerator is ignored in this stub; in Acumatica true makes the attribute generate a new
    /// Guid for the row.
    /// </summary>
    public class PXDBGuidAttribute : PXDBFieldAttribute { public PXDBGuidAttribute() { } public PXDBGuidAttribute(bool keyGenerator) { } }
    public class PXDBIdentityAttribute : PXDBIntAttribute { }
    public class PXDBTimestampAttribute : PXDBFieldAttribute { }
    public class PXDBCreatedByIDAttribute : PXDBGuidAttribute { }
    public class PXDBLastModifiedByIDAttribute : PXDBGuidAttribute { }
    public class PXDBCreatedByScreenIDAttribute : PXDBStringAttribute { }
    public class PXDBLastModifiedByScreenIDAttribute : PXDBStringAttribute { }
    public class PXDBCreatedDateTimeAttribute : PXDBDateAttribute { }
    public class PXDBLastModifiedDateTimeAttribute : PXDBDateAttribute { }

    // The value a new row gets: a constant, or typeof(field/Search) taken from the graph's current row or setup.
    public class PXDefaultAttribute : PXEventSubscriberAttribute
    {
        public PXDefaultAttribute() { }
        public PXDefaultAttribute(object defaultValue) { Constant = defaultValue; }
        public PXDefaultAttribute(Type sourceType) { SourceType = sourceType; }
        public PXDefaultAttribute(TypeCode converter, string constant) { Constant = Convert.ChangeType(constant, converter, System.Globalization.CultureInfo.InvariantCulture); }
        public object Constant { get; }
        public Type SourceType { get; }
        public PXPersistingCheck PersistingCheck { get; set; }
    }

    public class PXCacheNameAttribute : PXEventSubscriberAttribute { public PXCacheNameAttribute(string name) { Name = name; } public string Name { get; } }
    public class PXPrimaryGraphAttribute : PXEventSubscriberAttribute { public PXPrimaryGraphAttribute(Type graph) { Graph = graph; } public Type Graph { get; } }
    public class PXViewNameAttribute : PXEventSubscriberAttribute { public PXViewNameAttribute(string name) { Name = name; } public string Name { get; } }
    public class PXCopyPasteHiddenViewAttribute : PXEventSubscriberAttribute { }
    public class PXFilterableAttribute : PXEventSubscriberAttribute { }
    public class PXOverrideAttribute : PXEventSubscriberAttribute { }

    public class PXCopyPasteHiddenFieldsAttribute : PXEventSubscriberAttribute
    {
        public PXCopyPasteHiddenFieldsAttribute(params Type[] fields) { Fields = fields; }
        public Type[] Fields { get; }
        public Type[] FieldsToShowInSimpleImport { get; set; }
    }

    public class PXButtonAttribute : PXEventSubscriberAttribute
    {
        public bool MenuAutoOpen { get; set; }
        public bool DisplayOnMainToolbar { get; set; } = true;
    }

    public class PXProcessButtonAttribute : PXButtonAttribute { }

    public class PXStringListAttribute : PXEventSubscriberAttribute
    {
        public PXStringListAttribute(string[] allowedValues, string[] allowedLabels) { Values = allowedValues; Labels = allowedLabels; }
        public string[] Values { get; }
        public string[] Labels { get; }
    }

    public class PXIntListAttribute : PXEventSubscriberAttribute
    {
        public PXIntListAttribute(int[] allowedValues, string[] allowedLabels) { Values = allowedValues; Labels = allowedLabels; }
        public int[] Values { get; }
        public string[] Labels { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class PXRestrictorAttribute : PXEventSubscriberAttribute
    {
        /// <summary>
        /// pars is dropped here, whereas Acumatica fills the message's placeholders from those
        /// fields.
        /// </summary>
        public PXRestrictorAttribute(Type where, string message, params Type[] pars) { Where = where; Message = message; }
        public Type Where { get; }
        public string Message { get; }
    }

    public class PXUIFieldAttribute : PXEventSubscriberAttribute
    {
        public string DisplayName { get; set; }
        public PXUIVisibility Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Required { get; set; }

        /// <summary>
        /// The row argument of the callers is ignored: state is kept per field for the whole cache,
        /// whereas Acumatica applies a non-null row's setting to that row only.
        /// </summary>
        static void Set(PXCache cache, string field, bool? visible = null, bool? enabled = null, string name = null)
        {
            if (!cache.UI.TryGetValue(field, out var s)) s = (true, true, null);
            cache.UI[field] = (visible ?? s.Visible, enabled ?? s.Enabled, name ?? s.DisplayName);
        }

        public static void SetVisible<F>(PXCache cache, object row, bool isVisible) where F : IBqlField => Set(cache, typeof(F).Name, visible: isVisible);
        public static void SetVisible(PXCache cache, object row, string name, bool isVisible) => Set(cache, name, visible: isVisible);
        public static void SetEnabled<F>(PXCache cache, object row, bool isEnabled = true) where F : IBqlField => Set(cache, typeof(F).Name, enabled: isEnabled);
        public static void SetEnabled(PXCache cache, object row, string name, bool isEnabled) => Set(cache, name, enabled: isEnabled);
        public static void SetEnabled(PXCache cache, object row, bool isEnabled) { foreach (var f in cache.Info.Fields) Set(cache, f.Name, enabled: isEnabled); }
        public static void SetDisplayName<F>(PXCache cache, string displayName) where F : IBqlField => Set(cache, typeof(F).Name, name: displayName);
        public static void SetWarning<F>(PXCache cache, object row, string message) where F : IBqlField => SetError(cache, row, typeof(F).Name, message, PXErrorLevel.Warning);
        public static void SetError<F>(PXCache cache, object row, string message) where F : IBqlField => SetError(cache, row, typeof(F).Name, message, PXErrorLevel.Error);

        public static void SetError(PXCache cache, object row, string name, string message, PXErrorLevel level = PXErrorLevel.Error) =>
            cache.RaiseExceptionHandling(name, row, null, message == null ? null : new PXSetPropertyException(message, level));

        // The messages kept for a row: field name -> message.
        public static Dictionary<string, string> GetErrors(PXCache cache, object row, params PXErrorLevel[] levels) => cache.Errors
            .Where(e => (row == null || ReferenceEquals(e.Row, row)) && (levels.Length == 0 || levels.Contains(e.Error.ErrorLevel)))
            .GroupBy(e => e.Field).ToDictionary(g => g.Key, g => g.Last().Error.Message);
    }

    // A selector names the row a field refers to: typeof(Search<...>) or typeof(keyField).
    public class PXSelectorAttribute : PXEventSubscriberAttribute
    {
        /// <summary>
        /// fieldList is dropped in this stub; Acumatica uses it as the columns of the lookup.
        /// </summary>
        public PXSelectorAttribute(Type type, params Type[] fieldList) { Type = type; }
        public Type Type { get; }
        public Type SubstituteKey { get; set; }

        public static object Select<F>(PXCache cache, object row) where F : IBqlField
        {
            var field = DacField.Of(typeof(F));
            var selector = field.Attrs.OfType<PXSelectorAttribute>().FirstOrDefault() ?? throw new PXException("{0} has no selector.", typeof(F).Name);
            var value = field.Get(row);
            if (value == null) return null;
            var q = BqlQuery.Of(selector.Type);
            var hit = q.Run(cache.Graph, null).FirstOrDefault(t => BqlCompare.Cmp(q.SearchField(new BqlCtx { Rows = t, Args = Array.Empty<object>(), Graph = cache.Graph }), value) == 0);
            return hit?[0];
        }
    }
}

namespace PX.Data.ReferentialIntegrity.Attributes
{
    public class PXForeignReferenceAttribute : PXEventSubscriberAttribute { public PXForeignReferenceAttribute(Type reference) { Reference = reference; } public Type Reference { get; } }

    public class Field<TField> where TField : IBqlField
    {
        public class IsRelatedTo<TParentField> where TParentField : IBqlField { }
    }

    // PK.Find(graph, keys...): the row of T with these key values.
    public class PrimaryKeyOf<T> where T : class, IBqlTable, new()
    {
        public class By<TKey> where TKey : IBqlField
        {
            public static T Find(PXGraph graph, object key) => FindBy(graph, key);

            protected static T FindBy(PXGraph graph, object key)
            {
                var op = BqlQuery.Of(typeof(PXSelect<T>)).FieldOp(typeof(TKey));
                return graph.RowsOf(typeof(T)).OfType<T>().FirstOrDefault(r => BqlCompare.Cmp(op(new BqlCtx { Rows = new object[] { r }, Args = Array.Empty<object>(), Graph = graph }), key) == 0);
            }
        }

        public class By<TKey1, TKey2> where TKey1 : IBqlField where TKey2 : IBqlField
        {
            public static T Find(PXGraph graph, object key1, object key2) => FindBy(graph, key1, key2);

            protected static T FindBy(PXGraph graph, object key1, object key2)
            {
                var q = BqlQuery.Of(typeof(PXSelect<T>));
                var (op1, op2) = (q.FieldOp(typeof(TKey1)), q.FieldOp(typeof(TKey2)));
                return graph.RowsOf(typeof(T)).OfType<T>().FirstOrDefault(r =>
                {
                    var c = new BqlCtx { Rows = new object[] { r }, Args = Array.Empty<object>(), Graph = graph };
                    return BqlCompare.Cmp(op1(c), key1) == 0 && BqlCompare.Cmp(op2(c), key2) == 0;
                });
            }
        }
    }
}
