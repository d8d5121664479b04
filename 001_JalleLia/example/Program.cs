// The host example: plays Acumatica's part for JalleLia on the Acumatica stand-in.
//   <data.json> <Screen> [Field=Value …] [Action …]   open a screen (a graph class), pick or insert its record,
//                                                    set fields, press actions, persist, save the file
//   <data.json> Webhook <payload.json>               post the payload to CTPWebhookHandler
//   <data.json> Publish                              run every CustomizationPlugin's UpdateDatabase
using System;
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
            if (cache != null && record != null)
            {
                Console.WriteLine("Record " + cache.GetItemType().Name + ":");
                foreach (string field in cache.Fields)
                    Console.WriteLine("  " + field + " = " + cache.GetValue(record, field));
            }
            return error == null ? 0 : 1;
        }

        private static void Screen(string screen, string[] args, ref PXCache cache, ref object record)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == screen && typeof(PXGraph).IsAssignableFrom(t))
                ?? throw new ArgumentException("No screen " + screen);
            PXGraph graph = PXGraph.CreateInstance(type);
            PXView view = graph.Views[graph.PrimaryView];
            PXCache c = cache = view.Cache;
            var fields = args.Where(a => a.Contains('=')).Select(a => a.Split('=', 2)).ToList();
            var keys = fields.Where(f => c.Keys.Contains(f[0], StringComparer.OrdinalIgnoreCase)).ToList();

            if (keys.Count > 0)
            {
                object probe = cache.CreateInstance();
                foreach (var k in keys) cache.SetValue(probe, k[0], k[1]);
                record = cache.Locate(probe);
            }
            else if (cache.Keys.Count == 0)
                record = view.SelectSingle();
            if (record == null)
            {
                record = cache.CreateInstance();
                foreach (var k in keys) cache.SetValue(record, k[0], k[1]);
                record = cache.Insert(record);
            }
            cache.Current = record;

            foreach (var f in fields.Except(keys))
                cache.SetValueExt(record, f[0], f[1] == "" ? null : f[1]);
            if (fields.Count > keys.Count)
                record = cache.Update(record);

            foreach (string action in args.Where(a => !a.Contains('=')))
            {
                if (!graph.Actions.ContainsKey(action)) throw new ArgumentException("No action " + action + " on " + screen);
                foreach (object _ in graph.Actions[action].Press()) { }
                record = cache.Current ?? record;
            }
            if (graph.Caches.Values.Any(c => c.IsDirty)) graph.Actions.PressSave();
            record = cache.Locate(record) ?? record;
        }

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
            foreach (Type t in typeof(CTPSetup).Assembly.GetTypes().Where(t => typeof(CustomizationPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var plugin = (CustomizationPlugin)Activator.CreateInstance(t);
                plugin.UpdateDatabase();
                foreach (string line in plugin.Log) Console.WriteLine("[" + t.Name + "] " + line);
            }
        }

        private static void Report(Exception e)
        {
            while (e is AggregateException || e is System.Reflection.TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            if (e is PXRedirectToUrlException redirect)
                Console.WriteLine("Redirect: " + redirect.Url);
            else
                Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message);
        }
    }
}
