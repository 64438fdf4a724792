// Stand-in for the phone UI runtime's XAML parser (what Application.LoadComponent and
// DataTemplate.LoadContent do): reads a view's markup and builds its objects. It maps xmlns to
// CLR namespaces, sets attributes and property elements (also attached ones, Owner.Prop),
// fills content properties, converts text to the property's type, registers x:Name for
// FindName, keeps x:Key resources, resolves {StaticResource} and {Binding}, keeps
// DataTemplates as markup to build per item, and hooks event attributes to the component's
// methods. Also: the member access (get, set with conversion) bindings and styles use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>Names the property that an element's child elements (or text) go to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public partial class XmlLanguage
    {
        private XmlLanguage() { }
        /// <summary>
        /// The tag is ignored and a blank language is returned. The platform's
        /// XmlLanguage.GetLanguage keeps the tag as IetfLanguageTag.
        /// </summary>
        public static XmlLanguage GetLanguage(string ietfLanguageTag) { return new XmlLanguage(); }
    }

    public partial class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }

    public static partial class XamlLoader
    {
        public const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        public const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>The CLR namespaces the default (presentation) xmlns stands for.</summary>
        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
            "System.Windows.Shapes", "System.Windows.Documents", "System.Windows.Data", "System.Windows.Input",
            "System.Windows.Navigation"
        };

        private static readonly Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();

        /// <summary>The state of one build: the component events go to, the objects being built (for resources), the names made.</summary>
        internal sealed class Context
        {
            public object Component;
            public List<object> Stack = new List<object>();
            public List<object> OuterScopes = new List<object>();
            public Dictionary<string, object> Names = new Dictionary<string, object>();
        }

        /// <summary>A DataTemplate's markup with what it needs to be built again later.</summary>
        internal sealed class TemplateSource
        {
            public XElement Element;
            public object Component;
            public List<object> Scopes;

            /// <summary>A new tree from the markup; its names are registered on its root.</summary>
            public object Build()
            {
                if (Element == null) return null;
                var ctx = new Context { Component = Component };
                ctx.OuterScopes.AddRange(Scopes);
                object root = Create(Element, ctx);
                FrameworkElement element = root as FrameworkElement;
                if (element != null)
                {
                    foreach (KeyValuePair<string, object> name in ctx.Names) element.RegisterName(name.Key, name.Value);
                    RefreshTree(element);
                }
                return root;
            }
        }

        // ---------------------------------------------------------------- loading

        /// <summary>Application.LoadComponent: builds "/Assembly;component/Path.xaml" into the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string uri = resourceLocator.OriginalString.TrimStart('/');
            int split = uri.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (split < 0) throw new XamlParseException("Not a component URI: " + resourceLocator.OriginalString);
            string assemblyName = uri.Substring(0, split);
            string path = uri.Substring(split + ";component/".Length);
            Assembly assembly = new[] { component.GetType().Assembly }.Concat(Assemblies())
                .FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                ?? AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly).LoadFromAssemblyName(new AssemblyName(assemblyName));
            Stream stream = assembly.GetManifestResourceStream(path);
            if (stream == null)
            {
                string name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
                if (name != null) stream = assembly.GetManifestResourceStream(name);
            }
            if (stream == null) throw new XamlParseException("No XAML resource \"" + path + "\" in " + assemblyName);
            XDocument document;
            using (stream) document = XDocument.Load(stream);
            Load(component, document.Root, path);
        }

        /// <summary>Builds the markup's root element into an existing object (the component).</summary>
        private static void Load(object component, XElement root, string sourceName)
        {
            var ctx = new Context { Component = component };
            try
            {
                Populate(component, root, ctx);
            }
            catch (XamlParseException) { throw; }
            catch (Exception e)
            {
                throw new XamlParseException(sourceName + ": " + e.Message, e);
            }
            FrameworkElement element = component as FrameworkElement;
            if (element != null)
            {
                foreach (KeyValuePair<string, object> name in ctx.Names) element.RegisterName(name.Key, name.Value);
                RefreshTree(element);
            }
        }

        /// <summary>Reads every binding in the tree again (after a build, so ElementName finds later elements).</summary>
        private static void RefreshTree(FrameworkElement element)
        {
            element.RefreshBindings();
            foreach (FrameworkElement child in element.LogicalChildren.ToList()) RefreshTree(child);
        }

        /// <summary>Makes the object an element stands for (templates keep their markup instead of children).</summary>
        internal static object Create(XElement element, Context ctx)
        {
            Type type = ResolveType(element.Name);
            if (typeof(FrameworkTemplate).IsAssignableFrom(type))
            {
                var template = (FrameworkTemplate)Activator.CreateInstance(type);
                XElement content = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
                var scopes = new List<object>(ctx.OuterScopes);
                scopes.AddRange(ctx.Stack);
                template.Source = new TemplateSource { Element = content, Component = ctx.Component, Scopes = scopes };
                SetAttributes(template, element, ctx);
                return template;
            }
            object instance;
            instance = Activator.CreateInstance(type);
            Populate(instance, element, ctx);
            return instance;
        }

        /// <summary>Sets the element's attributes and children on the instance.</summary>
        private static void Populate(object instance, XElement element, Context ctx)
        {
            ctx.Stack.Add(instance);
            try
            {
                SetAttributes(instance, element, ctx);
                var content = new List<object>();
                foreach (XNode node in element.Nodes())
                {
                    // Only child elements are read, and text between tags is skipped. So
                    // <TextBlock>Hi</TextBlock> sets no text here, whereas the XAML parser gives
                    // such text to the content property.
                    XElement child = node as XElement;
                    if (child != null)
                    {
                        if (child.Name.LocalName.Contains(".")) SetPropertyElement(instance, child, ctx);
                        else AddContent(instance, Create(child, ctx), child, ctx);
                    }
                }
            }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
        }

        private static void SetAttributes(object instance, XElement element, Context ctx)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                string local = attribute.Name.LocalName;
                if (attribute.Name.Namespace == XamlNamespace)
                {
                    if (local == "Name") SetName(instance, attribute.Value, ctx);
                    continue;
                }
                Type attachedOwner = null;
                if (local.Contains("."))
                {
                    XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                    attachedOwner = ResolveType(ns + local.Substring(0, local.IndexOf('.')));
                    local = local.Substring(local.IndexOf('.') + 1);
                    if (attachedOwner.IsInstanceOfType(instance)) attachedOwner = null;
                }
                SetFromMarkup(instance, attachedOwner, local, attribute.Value, element, ctx);
            }
        }

        private static void SetName(object instance, string name, Context ctx)
        {
            FrameworkElement element = instance as FrameworkElement;
            if (element != null) element.Name = name;
            else
            {
                DependencyObject dependencyObject = instance as DependencyObject;
                if (dependencyObject != null) dependencyObject.SetValue("x:Name", name);
            }
            ctx.Names[name] = instance;
        }

        /// <summary>An attribute: event, markup extension ({Binding}, {StaticResource}) or text converted to the property's type.</summary>
        private static void SetFromMarkup(object instance, Type attachedOwner, string member, string text, XElement element, Context ctx)
        {
            if (attachedOwner == null)
            {
                EventInfo ev = instance.GetType().GetEvent(member, BindingFlags.Public | BindingFlags.Instance);
                if (ev != null)
                {
                    HookEvent(instance, ev, text, ctx);
                    return;
                }
            }
            string name = attachedOwner == null ? member : attachedOwner.Name + "." + member;
            if (text.StartsWith("{"))
            {
                object value = EvaluateExtension(ParseExtension(text, 0, out _), element, ctx);
                Binding binding = value as Binding;
                DependencyObject target = instance as DependencyObject;
                if (binding != null && target != null)
                {
                    target.SetBinding(name, binding);
                    return;
                }
                SetMember(instance, attachedOwner, member, value, ctx);
                return;
            }
            Type type = attachedOwner == null ? MemberType(instance, member) : AttachedType(attachedOwner, member);
            if (type == typeof(object) && (member.EndsWith("Brush") || member == "Foreground" || member == "Background" || member == "Fill" || member == "Stroke")) type = typeof(Brush);
            object converted = type == null ? (object)text : ConvertFromString(text, type);
            SetMember(instance, attachedOwner, member, converted, ctx);
        }

        /// <summary>&lt;Owner.Prop&gt;: collections get the children added, other properties the single child.</summary>
        private static void SetPropertyElement(object instance, XElement propertyElement, Context ctx)
        {
            string local = propertyElement.Name.LocalName;
            Type owner = ResolveType(propertyElement.Name.Namespace + local.Substring(0, local.IndexOf('.')));
            string member = local.Substring(local.IndexOf('.') + 1);
            bool attached = !owner.IsInstanceOfType(instance);
            List<XElement> children = propertyElement.Elements().ToList();
            if (!attached)
            {
                PropertyInfo property = FindProperty(instance.GetType(), member);
                object existing = property != null && property.CanRead ? property.GetValue(instance, null) : null;
                bool singleOfType = children.Count == 1 && property != null && property.CanWrite
                    && property.PropertyType.IsAssignableFrom(ResolveType(children[0].Name));
                if ((existing is IList || existing is IDictionary) && !singleOfType)
                {
                    ctx.Stack.Add(instance);
                    try
                    {
                        foreach (XElement child in children) AddToCollection(existing, Create(child, ctx), child, ctx);
                    }
                    finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
                    return;
                }
            }
            object value;
            ctx.Stack.Add(instance);
            try
            {
                value = Create(children[0], ctx);
            }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
            SetMember(instance, attached ? owner : null, member, value, ctx);
        }

        /// <summary>A child element of an element: goes to its content property (or into it, if it is a collection).</summary>
        private static void AddContent(object instance, object child, XElement childElement, Context ctx)
        {
            string property = ContentPropertyName(instance.GetType());
            if (property == null) throw new XamlParseException(instance.GetType().Name + " takes no content (" + (childElement != null ? childElement.Name.LocalName : "text") + ")");
            PropertyInfo info = FindProperty(instance.GetType(), property);
            object existing = info != null && info.CanRead ? info.GetValue(instance, null) : null;
            if ((existing is IList || existing is IDictionary) && !(info.CanWrite && child != null && info.PropertyType.IsInstanceOfType(child) && child is IEnumerable && !(child is string)))
            {
                AddToCollection(existing, child, childElement, ctx);
                return;
            }
            SetMember(instance, null, property, child, ctx);
        }

        private static void AddToCollection(object collection, object child, XElement childElement, Context ctx)
        {
            IDictionary dictionary = collection as IDictionary;
            if (dictionary != null)
            {
                object key = null;
                if (childElement != null)
                {
                    XAttribute keyAttribute = childElement.Attribute(XName.Get("Key", XamlNamespace)) ?? childElement.Attribute(XName.Get("Name", XamlNamespace));
                    if (keyAttribute != null) key = keyAttribute.Value;
                }
                if (key == null) throw new XamlParseException("A resource needs an x:Key: " + (childElement != null ? childElement.Name.LocalName : "?"));
                dictionary[key] = child;
                return;
            }
            ((IList)collection).Add(child);
        }

        private static string ContentPropertyName(Type type)
        {
            var attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
            return attribute == null ? null : attribute.Name;
        }

        /// <summary>Hooks a component's method (any visibility) by name to the event.</summary>
        private static void HookEvent(object instance, EventInfo ev, string handlerName, Context ctx)
        {
            object component = ctx.Component;
            MethodInfo method = null;
            for (Type t = component == null ? null : component.GetType(); t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == handlerName && m.GetParameters().Length == 2);
            }
            if (method == null) throw new XamlParseException("No method " + handlerName + " on " + (component == null ? "the component" : component.GetType().Name) + " for event " + ev.Name);
            Delegate handler = Delegate.CreateDelegate(ev.EventHandlerType, component, method, false);
            ev.AddEventHandler(instance, handler);
        }

        // ---------------------------------------------------------------- markup extensions

        private sealed class Extension
        {
            public string Name;
            public List<object> Positional = new List<object>();
            public Dictionary<string, object> Named = new Dictionary<string, object>();
        }

        /// <summary>Parses "{Name a, B=c, D={Inner x}}" starting at text[start] == '{'.</summary>
        private static Extension ParseExtension(string text, int start, out int end)
        {
            var ext = new Extension();
            int i = start + 1;
            while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
            int nameStart = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '}' && text[i] != ',') i++;
            ext.Name = text.Substring(nameStart, i - nameStart);
            while (i < text.Length)
            {
                while (i < text.Length && (char.IsWhiteSpace(text[i]) || text[i] == ',')) i++;
                if (i >= text.Length) break;
                if (text[i] == '}') { end = i + 1; return ext; }
                string key = null;
                object value;
                int tokenStart = i;
                while (i < text.Length && text[i] != '=' && text[i] != ',' && text[i] != '}' && text[i] != '{') i++;
                if (i < text.Length && text[i] == '=')
                {
                    key = text.Substring(tokenStart, i - tokenStart).Trim();
                    i++;
                    while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                }
                else i = tokenStart;
                if (i < text.Length && text[i] == '{')
                {
                    int inner;
                    value = ParseExtension(text, i, out inner);
                    i = inner;
                }
                else
                {
                    int valueStart = i;
                    while (i < text.Length && text[i] != ',' && text[i] != '}') i++;
                    value = text.Substring(valueStart, i - valueStart).Trim();
                }
                if (key == null) ext.Positional.Add(value);
                else ext.Named[key] = value;
            }
            end = text.Length;
            return ext;
        }

        private static object EvaluateExtension(Extension ext, XElement element, Context ctx)
        {
            string name = ext.Name.Contains(":") ? ext.Name.Substring(ext.Name.IndexOf(':') + 1) : ext.Name;
            Func<object, object> value = v => v is Extension ? EvaluateExtension((Extension)v, element, ctx) : v;
            switch (name)
            {
                case "StaticResource":
                    return FindResource(value(ext.Positional[0]), ctx);
                case "Binding":
                    var binding = new Binding();
                    if (ext.Positional.Count > 0) binding.Path = new PropertyPath((string)value(ext.Positional[0]));
                    foreach (KeyValuePair<string, object> pair in ext.Named)
                    {
                        object v = value(pair.Value);
                        switch (pair.Key)
                        {
                            case "Source": binding.Source = v; break;
                            case "ElementName": binding.ElementName = (string)v; break;
                            case "Converter": binding.Converter = (IValueConverter)v; break;
                            case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), (string)v, true); break;
                            // Only Source, ElementName, Converter and Mode are accepted as named
                            // arguments, and a path is taken only positionally. The platform's
                            // {Binding} also accepts Path=..., ConverterParameter and others,
                            // which throw here.
                            default: throw new XamlParseException("Binding." + pair.Key + " is not supported");
                        }
                    }
                    return binding;
                default:
                    // Only {StaticResource} and {Binding} are understood here. Markup such as
                    // {x:Null}, {TemplateBinding} or {RelativeSource} throws, though the
                    // platform's parser supports them.
                    throw new XamlParseException("Unknown markup extension {" + ext.Name + "}");
            }
        }

        /// <summary>{StaticResource}: the objects being built (innermost first), the template's scopes, the component's parents, App.xaml, the phone theme.</summary>
        private static object FindResource(object key, Context ctx)
        {
            var scopes = new List<object>(ctx.OuterScopes);
            scopes.AddRange(ctx.Stack);
            for (int i = scopes.Count - 1; i >= 0; i--)
            {
                object scope = scopes[i];
                ResourceDictionary dictionary = scope as ResourceDictionary;
                FrameworkElement element = scope as FrameworkElement;
                Application application = scope as Application;
                if (element != null && element.HasValue("Resources")) dictionary = element.Resources;
                if (application != null) dictionary = application.Resources;
                if (dictionary != null && dictionary.ContainsKey(key)) return dictionary.GetOwn(key);
            }
            FrameworkElement component = ctx.Component as FrameworkElement;
            if (component != null && component.Parent != null) return component.Parent.FindResource(key);
            object found = Application.LookupResource(key);
            // A key that is not found here is reported on standard error and gives null, so the
            // property is set to null. The platform's parser throws a XamlParseException for an
            // unresolved StaticResource.
            if (found == null) Console.Error.WriteLine("[xaml] no resource \"" + key + "\"");
            return found;
        }

        // ---------------------------------------------------------------- types

        private static IEnumerable<string> ClrNamespaces(XNamespace ns)
        {
            string name = ns.NamespaceName;
            if (name == PresentationNamespace) return PresentationClrNamespaces;
            if (name.StartsWith("clr-namespace:"))
            {
                string clr = name.Substring("clr-namespace:".Length);
                int semicolon = clr.IndexOf(';');
                // The ";assembly=" part of a clr-namespace is dropped here, and the type is then
                // looked for in every loaded assembly. The platform's parser looks only in the
                // assembly the xmlns names.
                return new[] { semicolon < 0 ? clr : clr.Substring(0, semicolon) };
            }
            throw new XamlParseException("Unknown xmlns " + name);
        }

        /// <summary>The CLR type of an element name: its xmlns's namespaces, searched in every loaded assembly.</summary>
        public static Type ResolveType(XName name)
        {
            foreach (string clrNamespace in ClrNamespaces(name.Namespace))
            {
                Type type = FindType(clrNamespace + "." + name.LocalName);
                if (type != null) return type;
            }
            throw new XamlParseException("Unknown type " + name.LocalName + " in " + name.NamespaceName);
        }

        /// <summary>
        /// The assemblies types are looked up in: those of the load context the stand-ins were loaded
        /// into (the phone host starts each run of the app in a fresh one), then the default context's.
        /// </summary>
        private static IEnumerable<Assembly> Assemblies()
        {
            AssemblyLoadContext own = AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly) ?? AssemblyLoadContext.Default;
            IEnumerable<Assembly> assemblies = own.Assemblies;
            if (own != AssemblyLoadContext.Default) assemblies = assemblies.Concat(AssemblyLoadContext.Default.Assemblies);
            return assemblies.ToList();
        }

        private static Type FindType(string fullName)
        {
            Type type;
            lock (_typeCache)
            {
                if (_typeCache.TryGetValue(fullName, out type)) return type;
            }
            foreach (Assembly assembly in Assemblies())
            {
                if (assembly.IsDynamic) continue;
                type = assembly.GetType(fullName, false);
                if (type != null) break;
            }
            if (type != null) lock (_typeCache) { _typeCache[fullName] = type; }
            return type;
        }

        /// <summary>A type by its simple name in the presentation namespaces or among the loaded types (for "Owner.Prop" names).</summary>
        private static Type FindTypeBySimpleName(string simpleName)
        {
            foreach (string clrNamespace in PresentationClrNamespaces)
            {
                Type type = FindType(clrNamespace + "." + simpleName);
                if (type != null) return type;
            }
            foreach (Assembly assembly in Assemblies())
            {
                if (assembly.IsDynamic) continue;
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                Type type = types.FirstOrDefault(t => t.Name == simpleName && t.GetMethods(BindingFlags.Public | BindingFlags.Static).Any(m => m.Name.StartsWith("Set")));
                if (type != null) return type;
            }
            return null;
        }

        // ---------------------------------------------------------------- members

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0) return property;
            }
            return null;
        }

        private static string AttachedKey(Type owner, string member) { return owner.Name + "." + member; }

        private static Type AttachedType(Type owner, string member)
        {
            MethodInfo setter = owner.GetMethod("Set" + member, BindingFlags.Public | BindingFlags.Static);
            return setter != null && setter.GetParameters().Length == 2 ? setter.GetParameters()[1].ParameterType : null;
        }

        /// <summary>Splits "Owner.Prop": a plain member when Owner is the target's own type or a base, else an attached property.</summary>
        private static Type SplitOwner(object target, ref string member)
        {
            int dot = member.IndexOf('.');
            if (dot < 0) return null;
            string ownerName = member.Substring(0, dot);
            member = member.Substring(dot + 1);
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                if (t.Name == ownerName) return null;
            }
            Type owner = FindTypeBySimpleName(ownerName);
            if (owner == null) throw new XamlParseException("Unknown owner type " + ownerName);
            return owner;
        }

        /// <summary>The type of a member of the object ("Text", "Grid.Row", "[0]"); null when unknown.</summary>
        public static Type MemberType(object target, string member)
        {
            if (target == null) return null;
            Type owner = SplitOwner(target, ref member);
            if (owner != null) return AttachedType(owner, member);
            if (member.StartsWith("[")) return typeof(object);
            PropertyInfo property = FindProperty(target.GetType(), member);
            return property == null ? null : property.PropertyType;
        }

        public static bool HasMember(object target, string member)
        {
            if (target == null) return false;
            if (member.StartsWith("[") || member.Contains(".")) return true;
            return FindProperty(target.GetType(), member) != null || (target is DependencyObject && ((DependencyObject)target).HasValue(member));
        }

        /// <summary>Reads a member: a property, an attached value ("Grid.Row"), an index ("[2]") or a value in the element's bag.</summary>
        public static object GetMember(object target, string member)
        {
            if (target == null) return null;
            if (member.StartsWith("["))
            {
                string index = member.Trim('[', ']');
                IList list = target as IList;
                int number;
                if (list != null && int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) return number < list.Count ? list[number] : null;
                IDictionary dictionary = target as IDictionary;
                if (dictionary != null) return dictionary.Contains(index) ? dictionary[index] : null;
                PropertyInfo indexer = target.GetType().GetProperty("Item");
                return indexer == null ? null : indexer.GetValue(target, new object[] { ConvertValue(index, indexer.GetIndexParameters()[0].ParameterType) });
            }
            Type owner = SplitOwner(target, ref member);
            if (owner != null)
            {
                MethodInfo getter = owner.GetMethod("Get" + member, BindingFlags.Public | BindingFlags.Static);
                if (getter != null && getter.GetParameters().Length == 1 && getter.GetParameters()[0].ParameterType.IsInstanceOfType(target)) return getter.Invoke(null, new[] { target });
                DependencyObject attachedTo = target as DependencyObject;
                return attachedTo == null ? null : attachedTo.GetValue(AttachedKey(owner, member));
            }
            PropertyInfo property = FindProperty(target.GetType(), member);
            if (property != null && property.CanRead) return property.GetValue(target, null);
            DependencyObject bag = target as DependencyObject;
            return bag == null ? null : bag.GetValue(member);
        }

        /// <summary>Sets a member ("Text", "Grid.Row") converting the value to its type; unknown members of an element go to its bag.</summary>
        public static void SetMember(object target, string member, object value)
        {
            Type owner = SplitOwner(target, ref member);
            SetMember(target, owner, member, value, null);
        }

        private static void SetMember(object target, Type attachedOwner, string member, object value, Context ctx)
        {
            if (attachedOwner != null)
            {
                MethodInfo setter = attachedOwner.GetMethod("Set" + member, BindingFlags.Public | BindingFlags.Static);
                if (setter != null && setter.GetParameters().Length == 2 && setter.GetParameters()[0].ParameterType.IsInstanceOfType(target))
                {
                    setter.Invoke(null, new[] { target, ConvertValue(value, setter.GetParameters()[1].ParameterType) });
                    return;
                }
                DependencyObject attachedTo = target as DependencyObject;
                if (attachedTo == null) throw new XamlParseException("Cannot attach " + attachedOwner.Name + "." + member + " to " + target.GetType().Name);
                attachedTo.SetValue(AttachedKey(attachedOwner, member), value);
                return;
            }
            PropertyInfo property = FindProperty(target.GetType(), member);
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, ConvertValue(value, property.PropertyType), null);
                return;
            }
            DependencyObject bag = target as DependencyObject;
            if (bag != null && property == null)
            {
                bag.SetValue(member, value);
                return;
            }
            throw new XamlParseException("Cannot set " + member + " on " + target.GetType().Name);
        }

        // ---------------------------------------------------------------- conversion

        /// <summary>Converts a value (often text from markup) to the type a property wants.</summary>
        public static object ConvertValue(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null) return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (underlying != null) return ConvertValue(value, underlying);
            string text = value as string;
            if (text != null) return ConvertFromString(text, type);
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is Color && typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush((Color)value);
            if (type.IsEnum) return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (value is Uri && typeof(ImageSource).IsAssignableFrom(type)) return new BitmapImage((Uri)value);
            throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name);
        }

        private static object ConvertFromString(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
            if (type == typeof(bool)) return bool.Parse(text.Trim());
            if (type == typeof(double) || type == typeof(float))
            {
                string t = text.Trim();
                double number = t.Equals("Auto", StringComparison.OrdinalIgnoreCase) ? double.NaN : double.Parse(t, CultureInfo.InvariantCulture);
                return type == typeof(float) ? (object)(float)number : number;
            }
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(text);
                if (n.Length == 1) return new Thickness(n[0]);
                if (n.Length == 2) return new Thickness(n[0], n[1], n[0], n[1]);
                return new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength)) return GridLength.Parse(text);
            if (typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(Color.Parse(text));
            throw new XamlParseException("Cannot convert \"" + text + "\" to " + type.Name);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
