// Part of the stand-in for Acumatica ERP: trace, exceptions, scopes, webhooks, customization plug-ins, PX.Common.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace PX.Data
{
    public enum MessageButtons { OK, OKCancel, YesNo, YesNoCancel, AbortRetryIgnore }
    public enum WebDialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }

    // The trace: lines "[Level] text" the host prints.
    public static class PXTrace
    {
        public static List<string> Lines { get; } = new List<string>();

        internal static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0) return format;
            try { return string.Format(format, args); }
            catch (FormatException) { return format; }
        }

        static void Write(string level, string format, object[] args) { lock (Lines) Lines.Add($"[{level}] {Format(format, args)}"); }
        public static void WriteInformation(string format, params object[] args) => Write("Information", format, args);
        public static void WriteWarning(string format, params object[] args) => Write("Warning", format, args);
        public static void WriteError(string format, params object[] args) => Write("Error", format, args);
        public static void WriteError(Exception e) => Write("Error", e.Message, null);
        public static void WriteVerbose(string format, params object[] args) => Write("Verbose", format, args);
    }

    public class PXException : Exception
    {
        public PXException() { }
        public PXException(string format, params object[] args) : base(PXTrace.Format(format, args)) { }
        public PXException(Exception inner, string format, params object[] args) : base(PXTrace.Format(format, args), inner) { }
    }

    public class PXSetPropertyException : PXException
    {
        public PXSetPropertyException(string message) : this(message, PXErrorLevel.Error) { }
        public PXSetPropertyException(string message, PXErrorLevel errorLevel) : base(message) { ErrorLevel = errorLevel; }
        public PXSetPropertyException(string format, PXErrorLevel errorLevel, params object[] args) : base(format, args) { ErrorLevel = errorLevel; }
        public PXErrorLevel ErrorLevel { get; }
    }

    public class PXBaseRedirectException : PXException
    {
        public enum WindowMode { Same, New, NewWindow, InlineWindow, Popup }
        public PXBaseRedirectException(string message) : base(message) { }
        public WindowMode Mode { get; protected set; }
    }

    public class PXRedirectToUrlException : PXBaseRedirectException
    {
        public PXRedirectToUrlException(string url, string message) : this(url, WindowMode.Same, message) { }
        public PXRedirectToUrlException(string url, WindowMode windowMode, string message) : base(message) { Url = url; Mode = windowMode; }
        public string Url { get; }
    }

    /// <summary>
    /// Empty in this stub, while Acumatica's class provides static redirect helpers such as
    /// TryRedirect.
    /// </summary>
    public static class PXRedirectHelper { }

    // Runs code as a user; the stand-in only records who.
    public sealed class PXLoginScope : IDisposable
    {
        static readonly AsyncLocal<string> Current = new AsyncLocal<string>();
        readonly string previous;
        public PXLoginScope(string userName, params string[] roles) { previous = Current.Value; Current.Value = userName; }
        public static string UserName => Current.Value ?? "admin";
        public void Dispose() => Current.Value = previous;
    }

    // Database connections are not modelled: the scope only marks a block.
    public sealed class PXConnectionScope : IDisposable
    {
        public void Dispose() { }
    }
}

namespace PX.Data.Webhooks
{
    public interface IWebhookHandler
    {
        Task<IHttpActionResult> ProcessRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}

namespace PX.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PXLocalizableAttribute : Attribute
    {
        public PXLocalizableAttribute() { }
        public PXLocalizableAttribute(string prefix) { Prefix = prefix; }
        public string Prefix { get; }
    }

    public interface IPrefetchable { void Prefetch(); }
    public interface IPXCompanyDependent { }

    public static class PXExtensions
    {
        public static bool IsIn<T>(this T value, params T[] values) => values.Contains(value);
        public static bool IsNotIn<T>(this T value, params T[] values) => !values.Contains(value);
    }
}

namespace Customization
{
    // A plug-in the publish runs: UpdateDatabase, with WriteLog lines the host prints.
    public abstract class CustomizationPlugin
    {
        public List<string> Log { get; } = new List<string>();
        public virtual void UpdateDatabase() { }
        public void WriteLog(string message) => Log.Add(message);
    }
}

namespace PX.Api.Models { public static class NamespaceInfo { } }
namespace PX.Api.Webhook { public static class NamespaceInfo { } }
namespace PX.SM { public static class NamespaceInfo { } }
