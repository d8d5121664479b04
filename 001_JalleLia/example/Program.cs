// The host example: plays Acumatica's part for JalleLia on the Acumatica stand-in.
//   <data.json> <Screen> [Field=Value …] [Action …]   open a screen (a graph class), pick or insert its record,
//                                                    set fields, press actions, persist, save the file
//   <data.json> Webhook <payload.json>               post the payload to CTPWebhookHandler
//   <data.json> Publish                              run every CustomizationPlugin's UpdateDatabase
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Customization;
using JalleLia.WebHook;
using PX.Data;

namespace JalleLia.Example
{
    public static class Program
    {
        /// <summary>
        /// Exit codes: 2 for fewer than two arguments, 1 when the command threw, 0 otherwise. The
        /// exception is caught, not rethrown, so the data file is still saved and the trace,
        /// processing messages and record are printed; rows persisted before a failing step reach
        /// the file.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: <data.json> <Screen> [Field=Value ...] [Action ...] | <data.json> Webhook <payload.json> | <data.json> Publish");
                return 2;
            }
            PXGraph.RegisterAssembly(typeof(CTPSetup).Assembly);
            PXDatabase.Load(args[0]);
            Exception error = null;
            PXCache cache = null;
            object record = null;
            try
            {
                if (args[1] == "Webhook")
                    Webhook(args[2]);
                else if (args[1] == "Publish")
                    Publish();
                else
                    Screen(args[1], args.Skip(2).ToArray(), ref cache, ref record);
            }
            catch (Exception e)
            {
                error = e;
            }
            PXDatabase.Save(args[0]);
            foreach (string line in PXTrace.Lines) Console.WriteLine("Trace " + line);
            foreach (var m in PXProcessing.Messages) Console.WriteLine("Processing " + m);
            if (error != null) Report(error);
            // Only Screen fills cache and record through its ref parameters, so Webhook and
            // Publish print no record, while a failed Screen still prints the record it had
            // reached.
            if (cache != null && record != null)
            {
                Console.WriteLine("Record " + cache.GetItemType().Name + ":");
                var messages = PXUIFieldAttribute.GetErrors(cache, record);
                foreach (string field in cache.Fields)
                    Console.WriteLine("  " + field + " = " + cache.GetValue(record, field)
                        + string.Concat(messages.Where(m => m.Key.Equals(field, StringComparison.OrdinalIgnoreCase)).Select(m => "  (" + m.Value + ")")));
                foreach (string line in DetailMessages(cache, record)) Console.WriteLine(line);
            }
            return error == null ? 0 : 1;
        }

        /// <summary>
        /// Finds the graph by class name across all loaded assemblies, picks or inserts the primary
        /// record from the key pairs, applies the other pairs, presses the actions in argument
        /// order, and saves when any cache is dirty.
        /// </summary>
        private static void Screen(string screen, string[] args, ref PXCache cache, ref object record)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == screen && typeof(PXGraph).IsAssignableFrom(t))
                ?? throw new ArgumentException("No screen " + screen);
            PXGraph graph = PXGraph.CreateInstance(type);
            PXView view = graph.Views[graph.PrimaryView];
            PXCache c = cache = view.Cache;
            // A split count of 2 keeps later '=' signs in the value: "Descr=a=b" gives field Descr
            // and value "a=b".
            var fields = args.Where(a => a.Contains('=')).Select(a => a.Split('=', 2)).ToList();
            var keys = fields.Where(f => c.Keys.Contains(f[0], StringComparer.OrdinalIgnoreCase)).ToList();

            // Given keys, Locate returns the row with those key values. A DAC without keys takes
            // the view's first row instead. When the DAC has keys but none are given, record stays
            // null and a new row is inserted below.
            if (keys.Count > 0)
            {
                object probe = cache.CreateInstance();
                foreach (var k in keys) cache.SetValue(probe, k[0], k[1]);
                record = cache.Locate(probe);
            }
            else if (cache.Keys.Count == 0)
                record = view.SelectSingle();
            // Insert gives null when a RowInserting handler cancels or a row with the same keys is
            // live, and nothing is inserted when AllowInsert is off, so record can remain null.
            if (record == null && cache.AllowInsert)
            {
                record = cache.CreateInstance();
                foreach (var k in keys) cache.SetValue(record, k[0], k[1]);
                record = cache.Insert(record);
            }
            cache.Current = record;

            // Each pair goes through SetValueExt so FieldUpdating, FieldVerifying and FieldUpdated
            // handlers run; an empty value sets null.
            foreach (var f in fields.Except(keys).Where(f => !f[0].Contains('.')))
                cache.SetValueExt(record, f[0], f[1] == "" ? null : f[1]);
            // The count includes dotted pairs, so a run with only View.Field pairs still updates
            // the primary record and raises its RowUpdated.
            if (fields.Count > keys.Count)
                record = cache.Update(record);
            // View.Field=Value edits that view's current (else first) row as a grid cell does: a changed copy goes to Update.
            foreach (var f in fields.Where(f => f[0].Contains('.')))
            {
                var name = f[0].Split('.', 2);
                PXView v = graph.Views[name[0]] ?? throw new ArgumentException("No view " + name[0] + " on " + screen);
                // All fields are copied into a fresh instance, so Update gets another object with
                // the same keys, copies its values onto the cached row and raises FieldUpdated
                // only for the changed field.
                object row = v.Cache.Current ?? v.SelectSingle(), copy = v.Cache.CreateInstance();
                foreach (string n in v.Cache.Fields) v.Cache.SetValue(copy, n, v.Cache.GetValue(row, n));
                v.Cache.SetValue(copy, name[1], f[1] == "" ? null : f[1]);
                v.Cache.Update(copy);
            }
            // A processing screen shows its list as it opens: the rows of its processing views.
            foreach (var f in type.GetFields().Where(f => IsProcessing(f.FieldType)))
                foreach (object row in ((IEnumerable)f.FieldType.GetMethod("Select", new[] { typeof(object[]) }).Invoke(f.GetValue(graph), new object[] { new object[0] })).RowCast<object>())
                {
                    PXCache rows = graph.Caches[row.GetType()];
                    Console.WriteLine("List " + f.Name + ": " + string.Join(", ", rows.Fields.Select(n => (n, v: rows.GetValue(row, n)))
                        .Where(x => x.v != null && x.v as string != "" && !false.Equals(x.v)).Select(x => x.n + "=" + x.v)));
                }

            // Press's result is enumerated to the end so an action written as an iterator runs
            // fully. Afterwards record follows the cache's Current, which an action may move to
            // another row.
            foreach (string action in args.Where(a => !a.Contains('=')))
            {
                if (!graph.Actions.ContainsKey(action)) throw new ArgumentException("No action " + action + " on " + screen);
                foreach (object _ in graph.Actions[action].Press()) { }
                if (record != null) record = cache.Current ?? record;
            }
            if (graph.Caches.Values.Any(c => c.IsDirty)) graph.Actions.PressSave();
            // Locating again after the save gives the cache's instance of the row; when it is
            // gone, as after a delete, the last object is kept.
            record = cache.Locate(record) ?? record;
        }

        // The screen also shows the record's detail rows (the views that read Current<> of its fields): their
        // RowSelected runs as they are shown, and the messages it sets on them are printed.
        private static IEnumerable<string> DetailMessages(PXCache cache, object record)
        {
            // Takes public view fields whose generic arguments read Current<> of a field declared
            // on the primary DAC or a base of it; the primary view itself is skipped below.
            foreach (var f in cache.Graph.GetType().GetFields().Where(f => typeof(PXSelectBase).IsAssignableFrom(f.FieldType) && ReadsCurrent(f.FieldType, cache.GetItemType())))
            {
                var view = (PXSelectBase)f.GetValue(cache.Graph);
                if (view.Cache == cache) continue;
                foreach (object row in ((IEnumerable)f.FieldType.GetMethod("Select", new[] { typeof(object[]) }).Invoke(view, new object[] { new object[0] })).RowCast<object>())
                {
                    // RowSelected is raised first so the messages its handlers set exist before
                    // they are read.
                    view.Cache.RaiseRowSelected(row);
                    foreach (var m in PXUIFieldAttribute.GetErrors(view.Cache, row))
                        yield return "  " + f.Name + " " + string.Join(",", view.Cache.Keys.Select(k => view.Cache.GetValue(row, k))) + ": " + m.Key + " (" + m.Value + ")";
                }
            }
        }

        private static bool IsProcessing(Type t) => t != null && (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(PXProcessingBase<>) || IsProcessing(t.BaseType));

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, every generic argument is searched
        /// recursively. For PXSelect&lt;ARTran, Where&lt;ARTran.refNbr,
        /// Equal&lt;Current&lt;ARInvoice.refNbr&gt;&gt;&gt;&gt; and dac ARInvoice, the search
        /// reaches Current&lt;ARInvoice.refNbr&gt;, whose declaring type matches, so the result is
        /// true.
        /// </summary>
        private static bool ReadsCurrent(Type t, Type dac) => t.IsGenericType && t.GetGenericArguments().Any(a => a.IsGenericType
            && a.GetGenericTypeDefinition() == typeof(Current<>) && a.GetGenericArguments()[0].DeclaringType.IsAssignableFrom(dac) || ReadsCurrent(a, dac));

        /// <summary>
        /// Both asynchronous steps are waited on with Result, so their failures surface as
        /// AggregateException, which Report unwraps.
        /// </summary>
        private static void Webhook(string payloadPath)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/webhooks")
            {
                Content = new StringContent(File.ReadAllText(payloadPath), Encoding.UTF8, "application/json")
            };
            var result = new CTPWebhookHandler().ProcessRequestAsync(request, CancellationToken.None).Result;
            var response = result.ExecuteAsync(CancellationToken.None).Result;
            Console.WriteLine("Webhook answered " + (int)response.StatusCode + " " + response.StatusCode + " (" + result.GetType().Name + ")");
        }

        private static void Publish()
        {
            // Each concrete CustomizationPlugin type is created through its parameterless
            // constructor; its Log lines are prefixed with the type name.
            foreach (Type t in typeof(CTPSetup).Assembly.GetTypes().Where(t => typeof(CustomizationPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var plugin = (CustomizationPlugin)Activator.CreateInstance(t);
                plugin.UpdateDatabase();
                foreach (string line in plugin.Log) Console.WriteLine("[" + t.Name + "] " + line);
            }
        }

        private static void Report(Exception e)
        {
            // Peels off the wrappers that Result and reflection calls add, so the exception thrown
            // inside is reported.
            while (e is AggregateException || e is System.Reflection.TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            if (e is PXRedirectToUrlException redirect)
                Console.WriteLine("Redirect: " + redirect.Url);
            else
                Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message);
        }
    }
}
