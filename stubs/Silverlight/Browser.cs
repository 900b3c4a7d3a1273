// Stand-in for Silverlight 5's System.Windows.Browser (HtmlPage, HtmlWindow, HtmlDocument, HtmlElement, ScriptObject)
// (headless: the page is the host's; every call is recorded and printed as "page: ...").
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        /// <summary>Stand-in extra: every call made on the page, as printed.</summary>
        public static List<string> Log { get; } = new List<string>();

        /// <summary>Stand-in extra: answers script calls (function name or "eval", arguments) -> result; default null.</summary>
        public static Func<string, object[], object> ScriptHandler { get; set; }

        /// <summary>Stand-in extra: whether calls are printed (default true).</summary>
        public static bool Print { get; set; } = true;

        public static bool IsEnabled { get; set; } = true;
        public static HtmlWindow Window { get; } = new HtmlWindow { tag = "window" };
        public static HtmlDocument Document { get; } = new HtmlDocument { tag = "document" };
        public static HtmlElement Plugin { get; } = new HtmlElement { tag = "plugin" };

        internal static object Record(string line, string name = null, params object[] args)
        {
            lock (Log) Log.Add(line);
            if (Print) Console.WriteLine("page: " + line);
            return name == null ? null : ScriptHandler?.Invoke(name, args);
        }
    }

    public class ScriptObject
    {
        internal string tag;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        public virtual object Invoke(string name, params object[] args) =>
            HtmlPage.Record(tag + ".Invoke(" + string.Join(", ", new object[] { name }.Concat(args ?? new object[0]).Select(a => a is string s ? s : a?.ToString() ?? "null")) + ")", name, args ?? new object[0]);
        public object GetProperty(string name) { lock (props) return props.TryGetValue(name, out var v) ? v : null; }
        public void SetProperty(string name, object value) { HtmlPage.Record(tag + ".SetProperty(" + name + ", " + value + ")"); lock (props) props[name] = value; }
    }

    public class HtmlObject : ScriptObject { }

    public sealed class HtmlWindow : HtmlObject
    {
        public object Eval(string code) => HtmlPage.Record("window.Eval(" + code + ")", "eval", code);
        public void Navigate(Uri navigateToUri) => HtmlPage.Record("window.Navigate(" + navigateToUri + ")");
        /// <summary>
        /// This stub returns the same window object for any target. In Silverlight the returned
        /// HtmlWindow is the window that the target names.
        /// </summary>
        public HtmlWindow Navigate(Uri navigateToUri, string target) { HtmlPage.Record("window.Navigate(" + navigateToUri + ", " + target + ")"); return this; }
        public HtmlWindow Navigate(Uri navigateToUri, string target, string targetFeatures) { HtmlPage.Record("window.Navigate(" + navigateToUri + ", " + target + ", " + targetFeatures + ")"); return this; }
        public void Alert(string alertText) => HtmlPage.Record("window.Alert(" + alertText + ")");
        /// <summary>
        /// With no ScriptHandler or a non-bool answer, Confirm returns true. In a browser it
        /// returns the user's choice in the dialog.
        /// </summary>
        public bool Confirm(string confirmText) => HtmlPage.Record("window.Confirm(" + confirmText + ")", "confirm", confirmText) as bool? ?? true;
    }

    public sealed class HtmlDocument : HtmlObject
    {
        readonly Dictionary<string, HtmlElement> elements = new Dictionary<string, HtmlElement>();

        /// <summary>Stand-in extra: the host adds the page's elements (e.g. "RunningFlag").</summary>
        public HtmlElement AddElement(string id, string tagName = "input") { var e = new HtmlElement { tag = "#" + id, Id = id, TagName = tagName }; lock (elements) elements[id] = e; return e; }

        public HtmlElement GetElementById(string id) { lock (elements) return id != null && elements.TryGetValue(id, out var e) ? e : null; }
        public HtmlElement Body { get; } = new HtmlElement { tag = "body", TagName = "body" };
        public Uri DocumentUri => Application.Current?.Host.Source;
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
        public void Submit() => HtmlPage.Record("document.Submit()");
    }

    public sealed class HtmlElement : HtmlObject
    {
        readonly Dictionary<string, string> attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Id { get; internal set; }
        public string TagName { get; internal set; }
        public string GetAttribute(string name) { lock (attrs) return attrs.TryGetValue(name, out var v) ? v : null; }
        public void SetAttribute(string name, string value) { HtmlPage.Record(tag + ".SetAttribute(" + name + ", " + value + ")"); lock (attrs) attrs[name] = value; }
        public void SetStyleAttribute(string name, string value) => HtmlPage.Record(tag + ".SetStyleAttribute(" + name + ", " + value + ")");
        public void Focus() => HtmlPage.Record(tag + ".Focus()");
    }
}
