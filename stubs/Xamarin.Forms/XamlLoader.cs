// Stand-in for Xamarin.Forms' XAML loader: reads a page's XAML (embedded by XamlG.targets) and builds its objects.
// Whatever it can't map is an error naming the file, the element and the attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception inner = null) : base(message, inner) { }
    }

    public static class XamlLoader
    {
        private const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        private const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly Dictionary<Assembly, Dictionary<string, (string Name, XDocument Doc)>> Pages = new();

        // fills `root` from the XAML whose x:Class is its type; returns the objects by x:Name
        public static IDictionary<string, object> Load(object root)
        {
            var asm = root.GetType().Assembly;
            Dictionary<string, (string, XDocument)> map;
            lock (Pages)
                if (!Pages.TryGetValue(asm, out map))
                {
                    Pages[asm] = map = new Dictionary<string, (string, XDocument)>();
                    foreach (var res in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
                    {
                        using var s = asm.GetManifestResourceStream(res);
                        var doc = XDocument.Load(s);
                        var cls = (string)doc.Root.Attribute(XName.Get("Class", XNs));
                        if (cls != null) map[cls] = (res, doc);
                    }
                }
            if (!map.TryGetValue(root.GetType().FullName, out var page))
                throw new XamlParseException("no XAML for " + root.GetType().FullName);
            var ctx = new Context { File = page.Item1, Root = root };
            try { ctx.Apply(root, page.Item2.Root); }
            catch (XamlParseException ex) when (!ex.Message.StartsWith(page.Item1)) { throw new XamlParseException(page.Item1 + ": " + ex.Message, ex); }
            return ctx.Names;
        }

        internal static void SetProperty(object target, string name, object value)
        {
            var p = target.GetType().GetProperty(name) ?? throw new XamlParseException(target.GetType().Name + " has no property " + name);
            p.SetValue(target, Convert(value, p.PropertyType, null));
        }

        private static object Convert(object value, Type type, XElement scope)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            var implicitOp = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (implicitOp != null) return implicitOp.Invoke(null, new[] { value });
            if (!(value is string s)) throw new XamlParseException("can't set a " + value.GetType().Name + " as " + type.Name);
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(int)) return int.Parse(s, inv);
            if (type == typeof(float)) return float.Parse(s, inv);
            if (type == typeof(double))
                return s switch { "Micro" => 10d, "Small" => 14d, "Default" => 14d, "Medium" => 17d, "Large" => 22d, _ => double.Parse(s, inv) };
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(Color)) return Color.Parse(s);
            if (type == typeof(Thickness)) return Thickness.Parse(s);
            if (type == typeof(GridLength)) return GridLength.Parse(s);
            if (type == typeof(Type)) return ResolveType(s, scope);
            if (type == typeof(LayoutOptions) || type == typeof(Keyboard))
                return (type.GetField(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    ?? type.GetProperty(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null))
                    ?? throw new XamlParseException(type.Name + " has no " + s);
            if (type == typeof(object)) return s;
            throw new XamlParseException("can't convert \"" + s + "\" to " + type.Name);
        }

        // "prefix:Name" or "Name" against the namespaces declared around `scope`
        private static Type ResolveType(string qualified, XElement scope)
        {
            var parts = qualified.Split(':');
            var ns = parts.Length == 2 ? scope.GetNamespaceOfPrefix(parts[0]) : scope.GetDefaultNamespace();
            return ResolveType(ns.NamespaceName, parts.Last(), scope);
        }

        private static Type ResolveType(string ns, string name, XElement at)
        {
            Type t = null;
            if (ns == FormsNs) t = typeof(Element).Assembly.GetType("Xamarin.Forms." + name);
            else if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring("clr-namespace:".Length).Split(';');
                var asmName = parts.Skip(1).Select(p => p.Split('=')).FirstOrDefault(p => p[0] == "assembly")?[1];
                var asm = asmName == null ? ContextRootAssembly : Assembly.Load(asmName);
                t = asm.GetType(parts[0] + "." + name);
            }
            return t ?? throw new XamlParseException("unknown element " + name + " (" + ns + ") at " + at.Name.LocalName);
        }

        [ThreadStatic] private static Assembly ContextRootAssembly;

        private sealed class Context
        {
            public string File;
            public object Root;
            public object BindingSource;
            public readonly Dictionary<string, object> Names = new Dictionary<string, object>();

            private XamlParseException Error(XElement e, string attribute, Exception inner = null) =>
                new XamlParseException(File + ": element " + e.Name.LocalName + (attribute == null ? "" : ", attribute " + attribute)
                    + (inner == null ? "" : ": " + inner.Message), inner);

            public object Create(XElement e)
            {
                ContextRootAssembly = Root.GetType().Assembly;
                if (e.Name.NamespaceName == XNs) throw Error(e, null);
                if (e.Name == XName.Get("StaticResource", FormsNs)) return Resource(e, (string)e.Attribute("Key"));
                var type = ResolveType(e.Name.NamespaceName, e.Name.LocalName, e);
                if (type == typeof(DataTemplate))
                {
                    var content = e.Elements().Single();
                    return new DataTemplate { Factory = item => new Context { File = File, Root = Root, BindingSource = item }.Create(content) };
                }
                if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && type.IsValueType) return Convert(e.Value.Trim(), type, e);
                var args = e.Element(XName.Get("Arguments", XNs))?.Elements().Select(Create).ToArray() ?? new object[0];
                object obj;
                try { obj = Activator.CreateInstance(type, args); }
                catch (Exception ex) { throw Error(e, null, ex.InnerException ?? ex); }
                Apply(obj, e);
                return obj;
            }

            public void Apply(object obj, XElement e)
            {
                ContextRootAssembly = Root.GetType().Assembly;
                var type = obj.GetType();
                foreach (var a in e.Attributes())
                {
                    if (a.IsNamespaceDeclaration) continue;
                    var name = a.Name.LocalName;
                    try
                    {
                        if (a.Name.NamespaceName == XNs)
                        {
                            if (name == "Name") Names[a.Value] = obj;
                            else if (name != "Class" && name != "FieldModifier" && name != "Key") throw Error(e, "x:" + name);
                            continue;
                        }
                        if (name.Contains('.')) { Attach(obj, e, name, Value(a.Value, e)); continue; }
                        var ev = type.GetEvent(name);
                        if (ev != null)
                        {
                            var method = Root.GetType().GetMethod(a.Value, Any) ?? throw Error(e, name + " (no method " + a.Value + ")");
                            ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, Root, method));
                            continue;
                        }
                        if (type.GetProperty(name) == null) throw Error(e, name);
                        var value = Value(a.Value, e);
                        if (value is Binding b)
                        {
                            // A binding is read once, at load, as a single property of the data
                            // template's item, and only inside a template. Xamarin.Forms bindings
                            // follow the BindingContext, update on change and allow dotted paths.
                            // A path that names no property gives null here, not an error.
                            value = BindingSource == null ? throw Error(e, name + " (binding without context)")
                                : BindingSource.GetType().GetProperty(b.Path)?.GetValue(BindingSource);
                            if (obj is Label l && name == "Text") l.Bound = true;
                        }
                        var p = type.GetProperty(name);
                        p.SetValue(obj, Convert(value, p.PropertyType, e));
                    }
                    catch (XamlParseException) { throw; }
                    catch (Exception ex) { throw Error(e, name, ex.InnerException ?? ex); }
                }
                foreach (var c in e.Elements())
                {
                    if (c.Name.NamespaceName == XNs && c.Name.LocalName == "Arguments") continue;
                    var local = c.Name.LocalName;
                    int dot = local.IndexOf('.');
                    if (dot < 0 && obj is IDictionary resources) { AddResources(resources, e); break; }
                    if (dot < 0) { AddContent(obj, e, Create(c)); continue; }
                    var owner = ResolveType(c.Name.NamespaceName, local.Substring(0, dot), c);
                    var p = type.GetProperty(local.Substring(dot + 1));
                    if (!owner.IsAssignableFrom(type)) { Attach(obj, c, local, Create(c.Elements().Single())); continue; }
                    if (p == null) throw Error(e, local);
                    var current = p.GetValue(obj);
                    if (current is IDictionary dict) { AddResources(dict, c); continue; }
                    var children = c.Elements().Select(Create).ToList();
                    if (current is IList list && !p.CanWrite)
                        foreach (var child in children) list.Add(child);
                    else p.SetValue(obj, Convert(children.Single(), p.PropertyType, c));
                }
            }

            private void AddResources(IDictionary dict, XElement holder)
            {
                foreach (var r in holder.Elements())
                {
                    if (r.Name.LocalName == "ResourceDictionary") { AddResources(dict, r); continue; }
                    var key = (string)r.Attribute(XName.Get("Key", XNs)) ?? throw Error(r, "x:Key");
                    dict[key] = Create(r);
                }
            }

            private void AddContent(object obj, XElement e, object child)
            {
                var cp = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true) ?? throw Error(e, "(content)");
                var p = obj.GetType().GetProperty(cp.Name);
                if (p.GetValue(obj) is IList list && !p.CanWrite) list.Add(child);
                else p.SetValue(obj, Convert(child, p.PropertyType, e));
            }

            // Owner.Property: through the owner's static SetProperty; the layouts' bounds and constraints are kept as they are
            private void Attach(object obj, XElement e, string qualified, object value)
            {
                var dot = qualified.IndexOf('.');
                var owner = ResolveType(e.GetDefaultNamespace().NamespaceName, qualified.Substring(0, dot), e);
                var setter = owner.GetMethod("Set" + qualified.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (setter != null) setter.Invoke(null, new[] { obj, Convert(value, setter.GetParameters()[1].ParameterType, e) });
                else if (owner == typeof(AbsoluteLayout) || owner == typeof(RelativeLayout)) ((BindableObject)obj).Attached[qualified] = value;
                else throw Error(e, qualified);
            }

            private object Value(string text, XElement e)
            {
                if (!text.StartsWith("{") || text.StartsWith("{}")) return text;
                var inner = text.Trim('{', '}').Trim();
                var sp = inner.IndexOf(' ');
                var kind = sp < 0 ? inner : inner.Substring(0, sp);
                var arg = sp < 0 ? "" : inner.Substring(sp + 1).Trim();
                switch (kind)
                {
                    case "StaticResource": return Resource(e, arg);
                    case "Binding": return new Binding { Path = arg.StartsWith("Path=") ? arg.Substring(5) : arg };
                    case "x:Static":
                        var dot = arg.LastIndexOf('.');
                        var t = ResolveType(arg.Substring(0, dot), e);
                        var member = arg.Substring(dot + 1);
                        const BindingFlags st = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                        return t.GetProperty(member, st)?.GetValue(null) ?? t.GetField(member, st)?.GetValue(null) ?? throw Error(e, text);
                    // Only StaticResource, Binding and x:Static are known here. Other markup
                    // extensions, such as DynamicResource or OnPlatform, are errors, though
                    // Xamarin.Forms supports them.
                    default: throw Error(e, text);
                }
            }

            private object Resource(XElement e, string key)
            {
                // Static resources are looked up only on the root page and then on the
                // application, not on the elements in between that Xamarin.Forms also searches.
                foreach (var holder in new object[] { Root, Application.Current })
                    if (holder?.GetType().GetProperty("Resources")?.GetValue(holder) is IDictionary d && d.Contains(key)) return d[key];
                throw Error(e, "StaticResource " + key);
            }
        }

        private sealed class Binding
        {
            public string Path;
        }
    }
}
