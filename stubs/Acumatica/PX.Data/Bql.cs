// Part of the stand-in for Acumatica ERP: BQL (classic and fluent) and the interpreter that evaluates it over rows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PX.Data.BQL;

namespace PX.Data
{
    public interface IBqlTable { }
    public interface IBqlField { }

    internal delegate bool Cond(BqlCtx c);
    internal delegate object Operand(BqlCtx c);

    internal sealed class BqlCtx
    {
        public object[] Rows;
        public object[] Args;
        public PXGraph Graph;
    }

    internal interface IBqlCond { Cond Build(BqlBuilder b); }
    internal interface IBqlNext { void Append(BqlBuilder b, List<(bool Or, Cond C)> chain); }
    internal interface IBqlCmp { Cond Build(BqlBuilder b, Operand left); }
    internal interface IBqlOp { Operand Build(BqlBuilder b); }
    internal interface IBqlJoinNode { void Build(BqlBuilder b); }
    internal interface IBqlSortNode { void Build(BqlBuilder b); }
    internal interface IBqlSearch { }

    internal sealed class BqlBuilder
    {
        public readonly List<Type> Tables = new List<Type>();
        public readonly List<(int Index, bool Left, Cond On)> Joins = new List<(int, bool, Cond)>();
        public readonly List<(Operand Op, bool Desc)> Sorts = new List<(Operand, bool)>();
        public int Params;
        public bool LenientSort;

        public static T New<T>(Type t) => (T)Activator.CreateInstance(t);
        public Cond Cond(Type t) => New<IBqlCond>(t).Build(this);
        public Cond Term(Type op, Type cmp) { var left = Op(op); return New<IBqlCmp>(cmp).Build(this, left); }

        public Cond Chain(Cond first, Type next)
        {
            var list = new List<(bool Or, Cond C)> { (false, first) };
            New<IBqlNext>(next).Append(this, list);
            var groups = new List<List<Cond>>();
            foreach (var (or, c) in list)
            {
                if (or || groups.Count == 0) groups.Add(new List<Cond>());
                groups[groups.Count - 1].Add(c);
            }
            return x => groups.Any(g => g.All(c => c(x)));
        }

        public Operand Op(Type t) => typeof(IBqlField).IsAssignableFrom(t) ? Field(t) : New<IBqlOp>(t).Build(this);

        public Operand Field(Type f) => TryField(f) ?? throw new PXException("BQL: the field {0}.{1} is not in the query.", f.DeclaringType?.Name, f.Name);

        public Operand TryField(Type f)
        {
            var fi = DacField.Of(f);
            for (int i = 0; i < Tables.Count; i++)
                if (fi.Dac.IsAssignableFrom(Tables[i]))
                {
                    int k = i;
                    return c => c.Rows[k] == null ? null : fi.Get(c.Rows[k]);
                }
            return null;
        }

        public Operand Param(Type field, bool optional)
        {
            int i = Params++;
            return c => i < c.Args.Length ? c.Args[i] : optional && field != null ? c.Graph?.CurrentValue(field) : null;
        }

        public Operand Current(Type field) => c => c.Graph?.CurrentValue(field);

        public void Join(Type table, Type on, bool left, Type next)
        {
            Tables.Add(table);
            Joins.Add((Tables.Count - 1, left, Cond(on)));
            if (next != null) New<IBqlJoinNode>(next).Build(this);
        }

        public void Sort(Type field, bool desc)
        {
            var op = LenientSort ? TryField(field) : Field(field);
            if (op != null) Sorts.Add((op, desc));
        }

        public static Cond Cmp(BqlBuilder b, Operand l, Type o, Func<int, bool> f)
        {
            var r = b.Op(o);
            return c => BqlCompare.Cmp(l(c), r(c)) is int x && f(x);
        }
    }

    internal static class BqlCompare
    {
        static bool IsNum(object o) => o is int || o is decimal || o is long || o is short || o is double || o is float || o is byte;

        static bool ToDec(object o, out decimal d)
        {
            d = 0;
            if (IsNum(o)) { d = Convert.ToDecimal(o, CultureInfo.InvariantCulture); return true; }
            return o is string s && decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
        }

        public static int? Cmp(object a, object b)
        {
            if (a == null || b == null) return null;
            if ((IsNum(a) || IsNum(b)) && ToDec(a, out var x) && ToDec(b, out var y)) return x.CompareTo(y);
            if (a.GetType() == b.GetType() && !(a is string) && a is IComparable ca) return ca.CompareTo(b);
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture).TrimEnd(),
                Convert.ToString(b, CultureInfo.InvariantCulture).TrimEnd(), StringComparison.OrdinalIgnoreCase);
        }

        public static int Sort(object a, object b) => Cmp(a, b) ?? (a == null ? (b == null ? 0 : -1) : 1);
    }

    // A query: its tables, joins, condition and order, built once per BQL type from its generic arguments.
    internal sealed class BqlQuery
    {
        static readonly ConcurrentDictionary<Type, BqlQuery> Built = new ConcurrentDictionary<Type, BqlQuery>();
        public Type[] Tables;
        public List<(int Index, bool Left, Cond On)> Joins;
        public Cond Where;
        public List<(Operand Op, bool Desc)> Sorts;
        public Operand SearchField;

        public static BqlQuery Of(Type t) => Built.GetOrAdd(t, Build);

        static Type[] Parts(Type t)
        {
            if (typeof(IBqlField).IsAssignableFrom(t)) return new[] { t };
            for (var x = t; x != null; x = x.BaseType)
                if (x.IsGenericType && x.Assembly == typeof(BqlQuery).Assembly) return x.GetGenericArguments();
            throw new PXException("BQL: {0} is not a query.", t.Name);
        }

        static BqlQuery Build(Type t)
        {
            var parts = Parts(t);
            var b = new BqlBuilder();
            bool search = typeof(IBqlField).IsAssignableFrom(parts[0]);
            b.Tables.Add(search ? DacField.Of(parts[0]).Dac : parts[0]);
            var q = new BqlQuery();
            foreach (var p in parts.Skip(1))
            {
                if (typeof(IBqlJoinNode).IsAssignableFrom(p)) BqlBuilder.New<IBqlJoinNode>(p).Build(b);
                else if (typeof(IBqlCond).IsAssignableFrom(p)) q.Where = b.Cond(p);
                else if (typeof(IBqlSortNode).IsAssignableFrom(p)) BqlBuilder.New<IBqlSortNode>(p).Build(b);
            }
            if (search) q.SearchField = b.Field(parts[0]);
            q.Tables = b.Tables.ToArray();
            q.Joins = b.Joins;
            q.Sorts = b.Sorts;
            return q;
        }

        public List<(Operand, bool)> SortsOf(Type orderBy)
        {
            var b = new BqlBuilder { LenientSort = true };
            b.Tables.AddRange(Tables);
            BqlBuilder.New<IBqlSortNode>(orderBy).Build(b);
            return b.Sorts;
        }

        public Operand FieldOp(Type field)
        {
            var b = new BqlBuilder();
            b.Tables.AddRange(Tables);
            return b.Field(field);
        }

        /// <summary>
        /// Acumatica turns BQL into SQL that the database runs, but this stub evaluates the query
        /// in memory: it joins the rows RowsOf gives with nested loops, then filters and sorts the
        /// tuples.
        /// </summary>
        public List<object[]> Run(PXGraph g, object[] args, List<(Operand Op, bool Desc)> sorts = null)
        {
            var ctx = new BqlCtx { Args = args ?? Array.Empty<object>(), Graph = g };
            int n = Tables.Length;
            var tuples = g.RowsOf(Tables[0]).Select(r => { var a = new object[n]; a[0] = r; return a; }).ToList();
            foreach (var (idx, left, on) in Joins)
            {
                var cand = g.RowsOf(Tables[idx]).ToList();
                var next = new List<object[]>();
                foreach (var t in tuples)
                {
                    bool any = false;
                    foreach (var r in cand)
                    {
                        var t2 = (object[])t.Clone();
                        t2[idx] = r;
                        ctx.Rows = t2;
                        if (on(ctx)) { next.Add(t2); any = true; }
                    }
                    if (!any && left) next.Add(t);
                }
                tuples = next;
            }
            if (Where != null) tuples = tuples.Where(t => { ctx.Rows = t; return Where(ctx); }).ToList();
            sorts ??= Sorts;
            if (sorts.Count > 0)
                tuples = tuples.OrderBy(t => t, Comparer<object[]>.Create((x, y) =>
                {
                    foreach (var (op, desc) in sorts)
                    {
                        int r = BqlCompare.Sort(op(new BqlCtx { Rows = x, Args = ctx.Args, Graph = g }), op(new BqlCtx { Rows = y, Args = ctx.Args, Graph = g }));
                        if (r != 0) return desc ? -r : r;
                    }
                    return 0;
                })).ToList();
            return tuples;
        }
    }

    // Fluent chaining: cond.And<next>, cond.Or<next>.
    public abstract class BqlChainableCondition<TSelf>
    {
        public class And<C> : BqlChainableCondition<And<C>>, IBqlCond
        {
            Cond IBqlCond.Build(BqlBuilder b) { var l = b.Cond(typeof(TSelf)); var r = b.Cond(typeof(C)); return x => l(x) && r(x); }
        }
        public class Or<C> : BqlChainableCondition<Or<C>>, IBqlCond
        {
            Cond IBqlCond.Build(BqlBuilder b) { var l = b.Cond(typeof(TSelf)); var r = b.Cond(typeof(C)); return x => l(x) || r(x); }
        }
    }

    // The base of every field class: operand, fluent comparisons, FromCurrent.
    public abstract class BqlField<TSelf> : IBqlField
    {
        public class IsEqual<O> : BqlChainableCondition<IsEqual<O>>, IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => b.Term(typeof(TSelf), typeof(Equal<O>)); }
        public class IsLess<O> : BqlChainableCondition<IsLess<O>>, IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => b.Term(typeof(TSelf), typeof(Less<O>)); }
        public sealed class FromCurrent : IBqlOp { Operand IBqlOp.Build(BqlBuilder b) => b.Current(typeof(TSelf)); }
    }

    public class Where<O, C> : BqlChainableCondition<Where<O, C>>, IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => b.Term(typeof(O), typeof(C)); }
    public class Where<O, C, N> : BqlChainableCondition<Where<O, C, N>>, IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => b.Chain(b.Term(typeof(O), typeof(C)), typeof(N)); }
    public class Where<W> : BqlChainableCondition<Where<W>>, IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => b.Cond(typeof(W)); }
    public class On<O, C> : IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => b.Term(typeof(O), typeof(C)); }
    public class On<O, C, N> : IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => b.Chain(b.Term(typeof(O), typeof(C)), typeof(N)); }

    public class And<O, C> : IBqlNext { void IBqlNext.Append(BqlBuilder b, List<(bool, Cond)> l) => l.Add((false, b.Term(typeof(O), typeof(C)))); }
    public class And<O, C, N> : IBqlNext
    {
        void IBqlNext.Append(BqlBuilder b, List<(bool, Cond)> l) { l.Add((false, b.Term(typeof(O), typeof(C)))); BqlBuilder.New<IBqlNext>(typeof(N)).Append(b, l); }
    }
    public class And<W> : IBqlNext { void IBqlNext.Append(BqlBuilder b, List<(bool, Cond)> l) => l.Add((false, b.Cond(typeof(W)))); }
    public class And2<W, N> : IBqlNext
    {
        void IBqlNext.Append(BqlBuilder b, List<(bool, Cond)> l) { l.Add((false, b.Cond(typeof(W)))); BqlBuilder.New<IBqlNext>(typeof(N)).Append(b, l); }
    }
    public class Or<O, C> : IBqlNext { void IBqlNext.Append(BqlBuilder b, List<(bool, Cond)> l) => l.Add((true, b.Term(typeof(O), typeof(C)))); }
    public class Or<O, C, N> : IBqlNext
    {
        void IBqlNext.Append(BqlBuilder b, List<(bool, Cond)> l) { l.Add((true, b.Term(typeof(O), typeof(C)))); BqlBuilder.New<IBqlNext>(typeof(N)).Append(b, l); }
    }
    public class Or<W> : IBqlNext { void IBqlNext.Append(BqlBuilder b, List<(bool, Cond)> l) => l.Add((true, b.Cond(typeof(W)))); }

    public class Equal<O> : IBqlCmp { Cond IBqlCmp.Build(BqlBuilder b, Operand l) => BqlBuilder.Cmp(b, l, typeof(O), x => x == 0); }
    public class NotEqual<O> : IBqlCmp { Cond IBqlCmp.Build(BqlBuilder b, Operand l) => BqlBuilder.Cmp(b, l, typeof(O), x => x != 0); }
    public class Greater<O> : IBqlCmp { Cond IBqlCmp.Build(BqlBuilder b, Operand l) => BqlBuilder.Cmp(b, l, typeof(O), x => x > 0); }
    public class Less<O> : IBqlCmp { Cond IBqlCmp.Build(BqlBuilder b, Operand l) => BqlBuilder.Cmp(b, l, typeof(O), x => x < 0); }
    public class IsNull : IBqlCmp { Cond IBqlCmp.Build(BqlBuilder b, Operand l) => c => l(c) == null; }
    public class IsNotNull : IBqlCmp { Cond IBqlCmp.Build(BqlBuilder b, Operand l) => c => l(c) != null; }

    // Access rights are not modelled: Match is always true.
    public class Match<U> : IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => c => true; }
    public class Match<T, U> : IBqlCond { Cond IBqlCond.Build(BqlBuilder b) => c => true; }

    public sealed class Required<F> : IBqlOp { Operand IBqlOp.Build(BqlBuilder b) => b.Param(typeof(F), false); }
    public sealed class Optional<F> : IBqlOp { Operand IBqlOp.Build(BqlBuilder b) => b.Param(typeof(F), true); }
    public sealed class Current<F> : IBqlOp { Operand IBqlOp.Build(BqlBuilder b) => b.Current(typeof(F)); }
    public sealed class True : BqlBool.Constant<True> { public True() : base(true) { } }
    public sealed class False : BqlBool.Constant<False> { public False() : base(false) { } }

    public class LeftJoin<T, C> : IBqlJoinNode { void IBqlJoinNode.Build(BqlBuilder b) => b.Join(typeof(T), typeof(C), true, null); }
    public class LeftJoin<T, C, N> : IBqlJoinNode { void IBqlJoinNode.Build(BqlBuilder b) => b.Join(typeof(T), typeof(C), true, typeof(N)); }
    public class LeftJoinSingleTable<T, C> : IBqlJoinNode { void IBqlJoinNode.Build(BqlBuilder b) => b.Join(typeof(T), typeof(C), true, null); }

    public class OrderBy<S> : IBqlSortNode { void IBqlSortNode.Build(BqlBuilder b) => BqlBuilder.New<IBqlSortNode>(typeof(S)).Build(b); }
    public class Asc<F> : IBqlSortNode { void IBqlSortNode.Build(BqlBuilder b) => b.Sort(typeof(F), false); }
    public class Desc<F> : IBqlSortNode { void IBqlSortNode.Build(BqlBuilder b) => b.Sort(typeof(F), true); }

    // Searches name a field whose value they give (used by PXDefault and PXSelector).
    public class Search<F> : IBqlSearch { }
    public class Search<F, W> : IBqlSearch { }
}

namespace PX.Data.BQL
{
    public interface IBqlDataType { }
    public interface IBqlString : IBqlDataType { }
    public interface IBqlInt : IBqlDataType { }
    public interface IBqlShort : IBqlDataType { }
    public interface IBqlLong : IBqlDataType { }
    public interface IBqlDecimal : IBqlDataType { }
    public interface IBqlBool : IBqlDataType { }
    public interface IBqlDateTime : IBqlDataType { }
    public interface IBqlGuid : IBqlDataType { }
    public interface IBqlByteArray : IBqlDataType { }

    public abstract class BqlType<TBqlType, TValue> where TBqlType : IBqlDataType
    {
        public abstract class Field<TSelf> : BqlField<TSelf> where TSelf : IBqlField { }

        public abstract class Constant<TSelf> : IBqlOp
        {
            protected Constant(TValue value) { Value = value; }
            public TValue Value { get; }
            Operand IBqlOp.Build(BqlBuilder b) { object v = Value; return c => v; }
        }
    }

    public abstract class BqlString : BqlType<IBqlString, string> { }
    public abstract class BqlInt : BqlType<IBqlInt, int> { }
    public abstract class BqlShort : BqlType<IBqlShort, short> { }
    public abstract class BqlLong : BqlType<IBqlLong, long> { }
    public abstract class BqlDecimal : BqlType<IBqlDecimal, decimal> { }
    public abstract class BqlBool : BqlType<IBqlBool, bool> { }
    public abstract class BqlDateTime : BqlType<IBqlDateTime, DateTime> { }
    public abstract class BqlGuid : BqlType<IBqlGuid, Guid> { }
    public abstract class BqlByteArray : BqlType<IBqlByteArray, byte[]> { }

    public sealed class boolTrue : BqlBool.Constant<boolTrue> { public boolTrue() : base(true) { } }
    public sealed class boolFalse : BqlBool.Constant<boolFalse> { public boolFalse() : base(false) { } }

    // Fluent parameters: each consumes the next query argument.
    public static class P
    {
        public sealed class AsInt : IBqlOp { Operand IBqlOp.Build(BqlBuilder b) => b.Param(null, false); }
        public sealed class AsString : IBqlOp { Operand IBqlOp.Build(BqlBuilder b) => b.Param(null, false); }
        public sealed class AsBool : IBqlOp { Operand IBqlOp.Build(BqlBuilder b) => b.Param(null, false); }
        public sealed class AsDecimal : IBqlOp { Operand IBqlOp.Build(BqlBuilder b) => b.Param(null, false); }
    }

    public static class BqlPlaceholder { }
}

namespace PX.Data.BQL.Fluent
{
    public class SelectFrom<T> where T : class, IBqlTable, new()
    {
        public class View : PXSelectBase<T>
        {
            public View(PXGraph graph) : base(graph) { }
            public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(View), args);
        }

        public class Where<C>
        {
            public class View : PXSelectBase<T>
            {
                public View(PXGraph graph) : base(graph) { }
                public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(View), args);
            }

            public class OrderBy<O>
            {
                public class View : PXSelectBase<T>
                {
                    public View(PXGraph graph) : base(graph) { }
                    public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(View), args);
                }
            }
        }

        public class OrderBy<O>
        {
            public class View : PXSelectBase<T>
            {
                public View(PXGraph graph) : base(graph) { }
                public static PXResultset<T> Select(PXGraph graph, params object[] args) => SelectStatic(graph, typeof(View), args);
            }
        }
    }
}
