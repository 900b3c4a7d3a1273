// Stand-in for Silverlight 5's runtime XAML parser (behind Application.LoadComponent, XamlReader.Load and template
// content), headless: builds and fills objects by reflection from the embedded .xaml of an assembly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Xaml
{
    // Creates and fills objects from XAML: types through XmlnsDefinition and clr-namespace, attribute values through type conversion, attached properties, property elements, content properties, events wired to the root, name scopes, {Binding}, {StaticResource}, {x:Null}, {x:Type}, {TemplateBinding}, {RelativeSource}, deferred templates.
    public static class XamlLoader
    {
        const string XNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        const BindingFlags PublicStatic = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        static readonly object Skip = new object();
        static readonly string[] ContentGuesses = { "Content", "Child", "Children", "Items", "Inlines", "Setters", "KeyFrames", "States", "Storyboard", "GradientStops", "Text" };
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<Type, string> contentNames = new Dictionary<Type, string>();
        static readonly HashSet<Assembly> refsLoaded = new HashSet<Assembly>();
        static Dictionary<string, List<KeyValuePair<Assembly, string>>> xmlns;
        static int asmCount;

        // Stand-in extra: what was skipped (unknown members, failed conversions, missing handlers or resources); also written to standard error when the environment variable SL_XAML_TRACE is set.
        public static readonly List<string> Unresolved = new List<string>();

        sealed class Ctx
        {
            public object Root;                  // the x:Class instance: event handlers are its methods
            public Assembly Asm;                 // clr-namespace without assembly= looks here first
            public NameScope Scope = new NameScope();
            public Dictionary<string, object> Names = new Dictionary<string, object>(), Outer;
            public List<object> Stack = new List<object>();   // objects being built, outermost first
            public List<Action> Post = new List<Action>();
            public Dictionary<object, Type> SetterTypes = new Dictionary<object, Type>();
        }

        sealed class ParsedMarkupExtension { public string Name; public List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>(); }

        // Fills component from "/Assembly;component/path.xaml" (the resource's logical name is the path).
        public static void LoadComponent(object component, Uri uri)
        {
            string s = uri.OriginalString, path = s.TrimStart('/');
            Assembly asm = component.GetType().Assembly;
            int i = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (i >= 0) { asm = FindAssembly(s.Substring(0, i).TrimStart('/')) ?? asm; path = s.Substring(i + 11); }
            var st = asm.GetManifestResourceStream(path) ?? throw new IOException("XAML resource '" + path + "' not found in " + asm.GetName().Name);
            using (st) Run(component, XDocument.Load(st).Root, new Ctx { Root = component, Asm = asm });
        }

        // Parses XAML text (XamlReader.Load): the root element declares its xmlns.
        public static object Load(string xaml) => Run(null, XDocument.Parse(xaml).Root, new Ctx());

        static object Run(object obj, XElement e, Ctx ctx)
        {
            if (obj is DependencyObject o && NameScope.GetNameScope(o) is NameScope own) ctx.Scope = own;
            if (obj == null) obj = Create(e, ctx); else Populate(obj, e, ctx);
            if (obj is DependencyObject d && NameScope.GetNameScope(d) == null) NameScope.SetNameScope(d, ctx.Scope);
            foreach (var a in ctx.Post) a();
            return obj;
        }

                static object Create(XElement e, Ctx ctx)
        {
            Type t = ResolveType(e.Name, ctx) ?? throw new InvalidOperationException("XAML: unknown type " + e.Name);
            if (t == typeof(string) || t.IsPrimitive || t.IsEnum || (t.IsValueType ? !e.HasElements : t.GetConstructor(Type.EmptyTypes) == null))
                return Conv(e.Value.Trim(), t, e, ctx);
            var obj = Activator.CreateInstance(t);
            Populate(obj, e, ctx);
            return obj;
        }

        static void Populate(object obj, XElement e, Ctx ctx)
        {
            ctx.Stack.Add(obj);
            try
            {
                foreach (var a in e.Attributes().OrderBy(a => a.Name.LocalName == "Property" || a.Name.LocalName == "TargetType" ? 0 : 1))
                {
                    string ns = a.Name.NamespaceName, n = a.Name.LocalName;
                    if (a.IsNamespaceDeclaration || (ns.Length > 0 && ns != XNs && !IsTypeNs(ns))) continue;
                    if (ns == XNs || n == "Name") { if (n == "Name") SetName(obj, a.Value, ctx); continue; }
                    int dot = n.LastIndexOf('.');
                    XName owner = dot < 0 ? null : XName.Get(n.Substring(0, dot), ns.Length > 0 ? ns : e.GetDefaultNamespace().NamespaceName);
                    Member(obj, owner, n.Substring(dot + 1), a.Value, e, ctx);
                }
                var tpl = obj as FrameworkTemplate;
                bool pureText = !e.Elements().Any(c => !c.Name.LocalName.Contains("."));
                foreach (var node in e.Nodes())
                    if (node is XElement c)
                    {
                        int dot = c.Name.LocalName.LastIndexOf('.');
                        if (dot > 0) PropertyElement(obj, c, dot, ctx);
                        else if (tpl != null) Defer(tpl, c, ctx);
                        else Content(obj, Create(c, ctx), c, pureText, ctx);
                    }
                    else if (node is XText x && tpl == null && string.Join(" ", x.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) is string s && s.Length > 0)
                        Content(obj, s, e, pureText, ctx);
            }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
        }

        // Template content stays XML, built per LoadContent with its own name scope; resources and handlers come from the file that defined it.
        static void Defer(FrameworkTemplate t, XElement xml, Ctx def)
        {
            var stack = new List<object>(def.Stack);
            t.ContentFactory = () => (DependencyObject)Run(null, xml, new Ctx { Root = def.Root, Asm = def.Asm, Outer = def.Names, Stack = new List<object>(stack) });
        }

        static void SetName(object obj, string name, Ctx ctx)
        {
            ctx.Names[name] = obj;
            ctx.Scope.RegisterName(name, obj);
            var p = Prop(obj.GetType(), "Name");
            if (p != null && p.CanWrite && p.PropertyType == typeof(string)) p.SetValue(obj, name);
        }

        // One attribute: event, property, or attached property (owner given).
        static void Member(object obj, XName owner, string prop, string value, XElement e, Ctx ctx)
        {
            string what = obj.GetType().Name + "." + (owner != null ? owner.LocalName + "." : "") + prop;
            // An attribute that fails here is recorded through Miss and then skipped, so loading
            // continues. Silverlight instead stops the load with a XamlParseException for an
            // unknown member, a failed conversion, or a missing handler or resource.
            try
            {
                Type ot = owner == null ? null : ResolveType(owner, ctx) ?? throw new InvalidOperationException("unknown owner type");
                if (ot != null && ot.IsInstanceOfType(obj) && Prop(ot, prop) != null) ot = null;
                if (ot == null && obj.GetType().GetEvent(prop) is EventInfo ev) Hook(obj, ev, value, ctx);
                else if (obj is Setter st && ot == null && prop == "Property") SetterProperty(st, value, e, ctx);
                else if (Value(value, MemberType(obj, ot, prop, ctx), e, ctx, obj, ot, prop) is var v && v != Skip) Assign(obj, ot, prop, v, e, ctx);
            }
            catch (Exception ex) { Miss(what, ex); }
        }

        static Type MemberType(object obj, Type owner, string prop, Ctx ctx)
        {
            if (obj is Setter && owner == null && prop == "Value") return ctx.SetterTypes.TryGetValue(obj, out var st) ? st : null;
            if (owner != null) return owner.GetMethod("Set" + prop, PublicStatic)?.GetParameters().ElementAtOrDefault(1)?.ParameterType ?? DependencyProperty.FromName(owner, prop)?.PropertyType;
            return Prop(obj.GetType(), prop)?.PropertyType ?? DependencyProperty.FromName(obj.GetType(), prop)?.PropertyType;
        }

        // Setter.Property="Name" or "Owner.Name" against the nearest Style's TargetType; Value then converts to its type.
        static void SetterProperty(Setter s, string name, XElement e, Ctx ctx)
        {
            var target = ctx.Stack.OfType<Style>().LastOrDefault()?.TargetType ?? typeof(FrameworkElement);
            string prop = name.Trim().Trim('(', ')');
            int dot = prop.LastIndexOf('.');
            Type owner = dot > 0 ? TypeOf(prop.Substring(0, dot), e, ctx) ?? target : target;
            var dp = DependencyProperty.FromName(owner, prop.Substring(dot + 1)) ?? throw new InvalidOperationException("no property " + name + " on " + target.Name);
            s.Property = dp;
            ctx.SetterTypes[s] = dp.PropertyType;
        }

        // Attribute text: a markup extension or text converted to type. Bindings are applied here (Skip returned), except on Setter.Value, which keeps the Binding.
        static object Value(string raw, Type type, XElement e, Ctx ctx, object target, Type owner, string prop)
        {
            if (!raw.StartsWith("{") || raw.StartsWith("{}")) return Conv(raw.StartsWith("{}") ? raw.Substring(2) : raw, type, e, ctx);
            int i = 0;
            object r = Eval(ParseMarkupExtension(raw, ref i), e, ctx);
            if (r is BindingBase b && !(target is Setter) && !(type != null && typeof(BindingBase).IsAssignableFrom(type))) { Bind(target, owner, prop, b, ctx); return Skip; }
            return r is string s && type != null ? Conv(s, type, e, ctx) : r;
        }

        static void Assign(object obj, Type owner, string prop, object v, XElement e, Ctx ctx)
        {
            if (owner != null)
            {
                var set = owner.GetMethod("Set" + prop, PublicStatic);
                if (set != null && set.GetParameters().Length == 2) { set.Invoke(null, new[] { obj, Fit(v, set.GetParameters()[1].ParameterType, e, ctx) }); return; }
            }
            else if (Prop(obj.GetType(), prop) is PropertyInfo p)
            {
                if (p.GetSetMethod() != null) { p.SetValue(obj, Fit(v, obj is Setter && prop == "Value" ? MemberType(obj, null, prop, ctx) : p.PropertyType, e, ctx)); return; }
                if (p.GetGetMethod() != null && p.GetValue(obj) is object cur && IsCollection(cur)) { Add(cur, v, e, ctx); return; }
            }
            var dp = DependencyProperty.FromName(owner ?? obj.GetType(), prop);
            if (dp == null || !(obj is DependencyObject d)) throw new InvalidOperationException("no such property");
            d.SetValue(dp, Fit(v, dp.PropertyType, e, ctx));
        }

        static object Fit(object v, Type t, XElement e, Ctx ctx) => v is string s && t != null && t != typeof(string) && t != typeof(object) ? Conv(s, t, e, ctx) : v;

        // <Owner.Prop>: a collection property gets the children added, others the single child (or the text).
        static void PropertyElement(object obj, XElement c, int dot, Ctx ctx)
        {
            string prop = c.Name.LocalName.Substring(dot + 1);
            // As with attributes, a property element that fails is recorded and skipped rather
            // than thrown, unlike Silverlight.
            try
            {
                Type ot = ResolveType(XName.Get(c.Name.LocalName.Substring(0, dot), c.Name.NamespaceName), ctx);
                if (ot != null && ot.IsInstanceOfType(obj) && Prop(ot, prop) != null) ot = null;
                PropertyInfo p = ot == null ? Prop(obj.GetType(), prop) : null;
                object cur = ot != null ? ot.GetMethod("Get" + prop, PublicStatic)?.Invoke(null, new[] { obj }) : p?.GetGetMethod() != null ? p.GetValue(obj) : null;
                var kids = c.Elements().ToList();
                Type pt = p?.PropertyType ?? MemberType(obj, ot, prop, ctx);
                bool single = kids.Count == 1 && pt != null && (p == null || p.GetSetMethod() != null) && ResolveType(kids[0].Name, ctx) is Type kt && pt.IsAssignableFrom(kt);
                if (cur != null && IsCollection(cur) && !single)
                {
                    ctx.Stack.Add(cur);
                    try { foreach (var k in kids) Add(cur, Create(k, ctx), k, ctx); } finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
                }
                else if (kids.Count > 0) Assign(obj, ot, prop, Create(kids[kids.Count - 1], ctx), c, ctx);
                else if (c.Value.Trim().Length > 0) Assign(obj, ot, prop, c.Value.Trim(), c, ctx);
            }
            catch (Exception ex) { Miss(obj.GetType().Name + "." + prop, ex); }
        }

        // A child element or text: to the content property ([ContentProperty], else a usual name), or added when the object is a collection. Text alone in an element with Inlines goes to Text.
        static void Content(object obj, object item, XElement src, bool pureText, Ctx ctx)
        {
            Type t = obj.GetType();
            string cp = ContentName(t);
            if (cp == null) { if (IsCollection(obj)) Add(obj, item, src, ctx); else Miss(t.Name + ": no content property for " + item); return; }
            var p = Prop(t, cp);
            object cur = p.GetGetMethod() != null ? p.GetValue(obj) : null;
            if (item is string && pureText && cur != null && IsCollection(cur) && Prop(t, "Text") is PropertyInfo tp && tp.PropertyType == typeof(string) && tp.CanWrite)
                tp.SetValue(obj, (tp.GetValue(obj) as string) + item);
            else if (cur != null && IsCollection(cur) && !(p.GetSetMethod() != null && p.PropertyType != typeof(object) && p.PropertyType.IsInstanceOfType(item))) Add(cur, item, src, ctx);
            else Assign(obj, null, cp, item, src, ctx);
        }

        static string ContentName(Type t)
        {
            if (contentNames.TryGetValue(t, out var n)) return n;
            for (var b = t; b != null && n == null; b = b.BaseType)
                n = b.GetCustomAttributesData().Where(a => a.AttributeType.Name == "ContentPropertyAttribute" && a.ConstructorArguments.Count == 1)
                     .Select(a => a.ConstructorArguments[0].Value as string).FirstOrDefault();
            // Silverlight takes the content property only from ContentPropertyAttribute. When no
            // such attribute is declared, this stub also tries a fixed list of usual property
            // names, so a child can land in a property that Silverlight would reject.
            if (n == null && !typeof(IList).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t)) n = ContentGuesses.FirstOrDefault(g => Prop(t, g) != null);
            return contentNames[t] = n;
        }

        static bool IsCollection(object o) => !(o is string) && (o is IList || o is IDictionary || o.GetType().GetMethods().Any(m => m.Name == "Add" && !m.IsStatic && m.GetParameters().Length is 1 or 2));

        // Adds to a list (text becomes a Run in inline collections) or, with its key, to a dictionary.
        static void Add(object coll, object item, XElement src, Ctx ctx)
        {
            if (coll is IDictionary d) { d[Key(item, src, ctx)] = item; return; }
            var adds = coll.GetType().GetMethods().Where(m => m.Name == "Add" && !m.IsStatic).ToList();
            var ones = adds.Where(m => m.GetParameters().Length == 1).OrderBy(m => m.GetParameters()[0].ParameterType == typeof(object) ? 1 : 0).ToList();
            var one = ones.FirstOrDefault(m => m.GetParameters()[0].ParameterType.IsInstanceOfType(item)) ?? ones.FirstOrDefault();
            if (one != null)
            {
                Type et = one.GetParameters()[0].ParameterType;
                if (item is string s && et != typeof(string) && et != typeof(object))
                    item = et.IsAssignableFrom(typeof(Documents.Run)) ? new Documents.Run { Text = s } : Conv(s, et, src, ctx);
                one.Invoke(coll, new[] { item });
            }
            else if (adds.FirstOrDefault(m => m.GetParameters().Length == 2) is MethodInfo two) two.Invoke(coll, new[] { Key(item, src, ctx), item });
            else Miss(coll.GetType().Name + ": cannot add " + item);
        }

        static object Key(object item, XElement src, Ctx ctx)
        {
            var k = src.Attribute(XName.Get("Key", XNs)) ?? src.Attribute(XName.Get("Name", XNs)) ?? src.Attribute("Name");
            if (k != null) return k.Value.StartsWith("{") ? Value(k.Value, null, src, ctx, null, null, null) : k.Value;
            return (item as Style)?.TargetType ?? (item as DataTemplate)?.DataType ?? throw new InvalidOperationException("XAML: " + src.Name.LocalName + " without x:Key");
        }

        static PropertyInfo Prop(Type t, string name)
        {
            PropertyInfo best = null;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.Name == name && p.GetIndexParameters().Length == 0 && (best == null || best.DeclaringType.IsAssignableFrom(p.DeclaringType))) best = p;
            return best;
        }

        // Event handler: the root's method of that name (any access); a delegate of the event's type, adapted when the signature differs.
        static void Hook(object obj, EventInfo ev, string handler, Ctx ctx)
        {
            var ms = new List<MethodInfo>();
            for (var b = ctx.Root?.GetType(); b != null; b = b.BaseType)
                ms.AddRange(b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == handler));
            Delegate d = ms.Select(m => Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, m, false)).FirstOrDefault(x => x != null);
            if (d == null)
            {
                var ps = ev.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                var m = ms.FirstOrDefault(x => x.GetParameters().Length == ps.Length) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0)
                    ?? throw new MissingMethodException("handler " + handler + " not found on " + ctx.Root?.GetType().Name);
                var args = m.GetParameters().Select((p, i) => (Expression)Expression.Convert(ps[i], p.ParameterType));
                d = Expression.Lambda(ev.EventHandlerType, Expression.Call(Expression.Constant(ctx.Root), m, args), ps).Compile();
            }
            ev.AddEventHandler(obj, d);
        }

        // "{Name a, K=v, K={Nested}}": positional arguments have a null key.
        static ParsedMarkupExtension ParseMarkupExtension(string s, ref int i)
        {
            int st = ++i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',') i++;
            var me = new ParsedMarkupExtension { Name = s.Substring(st, i - st) };
            while (i < s.Length && s[i] != '}')
            {
                while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
                if (i >= s.Length || s[i] == '}') break;
                object v = ReadArg(s, ref i, true);
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                if (i < s.Length && s[i] == '=' && v is string k) { i++; me.Args.Add(new KeyValuePair<string, object>(k, ReadArg(s, ref i, false))); }
                else me.Args.Add(new KeyValuePair<string, object>(null, v));
            }
            i++;
            return me;
        }

        static object ReadArg(string s, ref int i, bool key)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i < s.Length && s[i] == '{') return ParseMarkupExtension(s, ref i);
            var sb = new StringBuilder();
            char q = i < s.Length && (s[i] == '\'' || s[i] == '"') ? s[i++] : '\0';
            for (int depth = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (q != '\0') { if (c == q) { i++; break; } }
                else if (depth == 0 && (c == ',' || c == '}' || (key && c == '='))) break;
                else if (c == '[' || c == '(') depth++;
                else if (c == ']' || c == ')') depth--;
                if (c == '\\' && i + 1 < s.Length) c = s[++i];
                sb.Append(c);
            }
            return q != '\0' ? sb.ToString() : sb.ToString().Trim();
        }

        static object Eval(ParsedMarkupExtension me, XElement e, Ctx ctx)
        {
            string name = me.Name.Substring(me.Name.IndexOf(':') + 1);
            var a0 = me.Args.FirstOrDefault();
            string first = (a0.Value is ParsedMarkupExtension m0 ? Eval(m0, e, ctx) : a0.Value) as string;
            switch (name)
            {
                case "Binding": return Make(new Binding(), me, "Path", e, ctx);
                case "TemplateBinding": return new Binding(first) { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) };
                case "RelativeSource": return Make(new RelativeSource(), me, "Mode", e, ctx);
                case "StaticResource": return Lookup(first, ctx);
                case "Null": return null;
                case "Type": return TypeOf(first, e, ctx);
            }
            // Only these six extensions are known in this stub. Any other, including custom
            // IMarkupExtension classes that Silverlight 5 accepts, throws here, and Member then
            // records the attribute as skipped.
            throw new NotSupportedException("markup extension {" + me.Name + "}");
        }

        static object Make(object o, ParsedMarkupExtension me, string positional, XElement e, Ctx ctx)
        {
            foreach (var kv in me.Args)
            {
                var p = Prop(o.GetType(), kv.Key ?? positional) ?? throw new InvalidOperationException(o.GetType().Name + "." + kv.Key);
                object v = kv.Value is ParsedMarkupExtension m ? Eval(m, e, ctx) : kv.Value;
                p.SetValue(o, p.PropertyType == typeof(Type) && v is string ts ? TypeOf(ts, e, ctx) : Fit(v, p.PropertyType, e, ctx));
            }
            return o;
        }

        // {StaticResource}: resources of the objects being built (innermost first), up the root's tree, then Application.Resources.
        static object Lookup(object key, Ctx ctx)
        {
            for (int i = ctx.Stack.Count - 1; i >= 0; i--)
            {
                var o = ctx.Stack[i];
                var rd = o as ResourceDictionary ?? (o as FrameworkElement)?.ResourcesIfAny ?? (o as Application)?.ResourcesIfAny;
                if (rd != null && rd.TryGet(key, out var v)) return v;
            }
            var hit = (ctx.Stack.FirstOrDefault() as FrameworkElement)?.TryFindResource(key);
            if (hit != null) return hit;
            var app = Application.Current?.ResourcesIfAny;
            if (app != null && app.TryGet(key, out var av)) return av;
            throw new KeyNotFoundException("StaticResource '" + key + "' not found");
        }

        // Applied once the whole file is built, so ElementName (resolved here into Source) finds later elements too.
        static void Bind(object target, Type owner, string prop, BindingBase bb, Ctx ctx) => ctx.Post.Add(() =>
        {
            try
            {
                var b = bb as Binding;
                // ElementName is turned into a fixed Source once, after the file is built. The
                // lookup covers only this file's x:Name table and, for template content, the
                // defining file's table. Silverlight instead looks the name up in the target's
                // name scope when the binding is applied.
                if (!string.IsNullOrEmpty(b?.ElementName) && (ctx.Names.TryGetValue(b.ElementName, out var src) || (ctx.Outer != null && ctx.Outer.TryGetValue(b.ElementName, out src))))
                { b.ElementName = null; b.Source = src; }
                var dp = DependencyProperty.FromName(owner ?? target.GetType(), prop);
                if (dp != null && target is DependencyObject d) BindingOperations.SetBinding(d, dp, bb);
                else if (b?.Source != null)   // plain CLR property: one-time value
                {
                    object v = b.Source;
                    foreach (var seg in (b.Path?.Path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)) v = v == null ? null : Prop(v.GetType(), seg)?.GetValue(v);
                    Assign(target, owner, prop, v, null, ctx);
                }
                else Miss("binding on " + target.GetType().Name + "." + prop + ": not a dependency property");
            }
            catch (Exception ex) { Miss("binding on " + target.GetType().Name + "." + prop, ex); }
        });

                static Type TypeOf(string name, XElement e, Ctx ctx)
        {
            if (string.IsNullOrEmpty(name)) return null;
            int c = name.IndexOf(':');
            string ns = e == null ? "http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                : c < 0 ? e.GetDefaultNamespace().NamespaceName : e.GetNamespaceOfPrefix(name.Substring(0, c))?.NamespaceName;
            return ns == null ? null : ResolveType(XName.Get(name.Substring(c + 1), ns), ctx);
        }

        static Type ResolveType(XName n, Ctx ctx)
        {
            string ns = n.NamespaceName, local = n.LocalName;
            string key = ns + "|" + local + (ns.StartsWith("clr-namespace:") && !ns.Contains("assembly=") ? "|" + ctx?.Asm?.FullName : "");
            if (types.TryGetValue(key, out var t)) return t;
            t = Find(ns, local, ctx);
            if (t == null && ctx?.Asm != null && refsLoaded.Add(ctx.Asm))
            {
                foreach (var r in ctx.Asm.GetReferencedAssemblies()) Safe(() => Assembly.Load(r));
                t = Find(ns, local, ctx);
            }
            if (t != null) types[key] = t;
            return t;
        }

        static Type Find(string ns, string local, Ctx ctx)
        {
            if (ns == XNs) return typeof(object).Assembly.GetType("System." + local);
            if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring(14).Split(';');
                string full = parts[0].Trim() + "." + local;
                string an = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring(9);
                Type t = an != null ? FindAssembly(an)?.GetType(full) : ctx?.Asm?.GetType(full);
                return t ?? typeof(XamlLoader).Assembly.GetType(full) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => Safe(() => a.GetType(full))).FirstOrDefault(x => x != null);
            }
            if (Map().TryGetValue(ns, out var l))
                foreach (var kv in l) if (kv.Key.GetType(kv.Value + "." + local) is Type t) return t;
            return null;
        }

        static T Safe<T>(Func<T> f) { try { return f(); } catch { return default(T); } }

        static bool IsTypeNs(string ns) => ns.StartsWith("clr-namespace:") || Map().ContainsKey(ns);

        // XmlnsDefinition attributes of the loaded assemblies (rebuilt when more are loaded).
        static Dictionary<string, List<KeyValuePair<Assembly, string>>> Map()
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            if (xmlns != null && asms.Length == asmCount) return xmlns;
            var m = new Dictionary<string, List<KeyValuePair<Assembly, string>>>();
            foreach (var a in asms)
                foreach (var d in Safe(() => a.GetCustomAttributesData()) ?? new List<CustomAttributeData>())
                    if (d.AttributeType.Name == "XmlnsDefinitionAttribute" && d.ConstructorArguments.Count == 2 && d.ConstructorArguments[0].Value is string x && d.ConstructorArguments[1].Value is string c)
                    {
                        if (!m.TryGetValue(x, out var l)) m[x] = l = new List<KeyValuePair<Assembly, string>>();
                        l.Add(new KeyValuePair<Assembly, string>(a, c));
                    }
            asmCount = asms.Length;
            return xmlns = m;
        }

        static Assembly FindAssembly(string name)
            => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Safe(() => Assembly.Load(new AssemblyName(name)));

        // Attribute text to a property type: Type names, path data (kept as text), images, the stand-in's conversions (Binding.ConvertTo), then Parse, a string constructor or a TypeConverter.
        static object Conv(string s, Type t, XElement e, Ctx ctx)
        {
            if (t == null || t == typeof(object) || t == typeof(string)) return s;
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (u != t && s.Trim().Length == 0) return null;
            if (u == typeof(Type)) return TypeOf(s.Trim(), e, ctx);
            if (typeof(Geometry).IsAssignableFrom(u) && u.IsAssignableFrom(typeof(PathGeometry))) return new PathGeometry { Data = s };
            if (u != typeof(object) && u.IsAssignableFrom(typeof(BitmapImage))) return new BitmapImage(new Uri(s.Trim(), UriKind.RelativeOrAbsolute));
            if (u == typeof(bool)) return bool.Parse(s.Trim());
            object v = Binding.ConvertTo(s, u);
            if (v != null && u.IsInstanceOfType(v)) return v;
            s = s.Trim();
            if (u.GetMethod("Parse", PublicStatic | BindingFlags.NonPublic, null, new[] { typeof(string) }, null) is MethodInfo parse && u.IsAssignableFrom(parse.ReturnType)) return parse.Invoke(null, new object[] { s });
            if (u.GetConstructor(new[] { typeof(string) }) is ConstructorInfo sc) return sc.Invoke(new object[] { s });
            var tc = TypeDescriptor.GetConverter(u);
            if (tc.CanConvertFrom(typeof(string))) return tc.ConvertFromInvariantString(s);
            throw new FormatException("cannot convert '" + s + "' to " + u.Name);
        }

        static void Miss(string what, Exception ex = null)
        {
            if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            string s = what + (ex == null ? "" : ": " + ex.Message);
            if (Unresolved.Count < 500) Unresolved.Add(s);
            if (Environment.GetEnvironmentVariable("SL_XAML_TRACE") != null) Console.Error.WriteLine("xaml: " + s);
        }
    }
}
