// Stand-in for Xamarin.Forms' XAML loader: builds a page's element tree from its embedded .xaml
// at run time. The build step (build/Xamarin.Forms.targets) embeds each .xaml and writes the
// partial class's x:Name fields and its InitializeComponent(), which calls LoadFromXaml.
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
    public enum XamlCompilationOptions
    {
        /// <summary>
        /// Only Compile exists here; Xamarin.Forms also has Skip.
        /// </summary>
        Compile
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is ignored: whatever it says, the page's XAML is parsed at run time by
        /// LoadFromXaml, whereas Xamarin.Forms compiles it at build time when Compile is set.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
        }
    }

    public static class Extensions
    {
        private const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        private static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        // resource: the name under which the build step embedded the page's .xaml
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType, string resource)
        {
            XElement root;
            using (Stream stream = callingType.Assembly.GetManifestResourceStream(resource))
            {
                root = XDocument.Load(stream).Root;
            }
            var loader = new Loader { Root = (Element)(object)view, CallingType = callingType };
            loader.Root.NameScope = new Dictionary<string, object>();
            loader.Apply(root, view);
            return view;
        }

        private class Loader
        {
            public Element Root;
            public Type CallingType;

            public void Apply(XElement xml, object target)
            {
                Type type = target.GetType();
                foreach (XAttribute attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    string name = attribute.Name.LocalName;
                    if (attribute.Name.Namespace == XamlNamespace)
                    {
                        if (name == "Name")
                        {
                            Root.NameScope[attribute.Value] = target;
                            ((Element)target).StyleId = attribute.Value;
                        }
                    }
                    else if (attribute.Name.Namespace != XNamespace.None)
                    {
                        continue;
                    }
                    else if (name.Contains("."))
                    {
                        // an attached property such as Grid.Row
                        string[] parts = name.Split('.');
                        MethodInfo setter = ResolveType(FormsNamespace, parts[0]).GetMethod("Set" + parts[1]);
                        setter?.Invoke(null, new[] { target, ConvertValue(attribute.Value, setter.GetParameters()[1].ParameterType) });
                    }
                    else if (type.GetEvent(name) is EventInfo eventInfo)
                    {
                        MethodInfo handler = CallingType.GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, Root, handler));
                    }
                    else if (type.GetProperty(name) is PropertyInfo property && property.CanWrite)
                    {
                        object value = ConvertValue(attribute.Value, property.PropertyType);
                        if (value != null)
                            property.SetValue(target, value);
                    }
                }

                foreach (XElement child in xml.Elements())
                {
                    if (child.Name.LocalName.Contains("."))
                    {
                        // a property element such as Grid.RowDefinitions; those that the stand-in doesn't model are left out
                        PropertyInfo property = type.GetProperty(child.Name.LocalName.Split('.')[1]);
                        if (property == null)
                            continue;
                        if (property.GetValue(target) is IList list)
                        {
                            foreach (XElement item in child.Elements())
                                list.Add(Create(item));
                        }
                        else
                        {
                            property.SetValue(target, Create(child.Elements().Single()));
                        }
                    }
                    else if (target is Layout<View> layout)
                    {
                        layout.Children.Add((View)Create(child));
                    }
                    else
                    {
                        type.GetProperty("Content").SetValue(target, Create(child));
                    }
                }
            }

            private object Create(XElement xml)
            {
                object created = Activator.CreateInstance(ResolveType(xml.Name.NamespaceName, xml.Name.LocalName));
                Apply(xml, created);
                return created;
            }

            private Type ResolveType(string xmlNamespace, string name)
            {
                if (xmlNamespace == FormsNamespace)
                    return typeof(Element).Assembly.GetType("Xamarin.Forms." + name, true);
                string clrNamespace = xmlNamespace.Split(';')[0].Replace("clr-namespace:", "");
                return AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(clrNamespace + "." + name))
                    .First(t => t != null);
            }

            private static object ConvertValue(string value, Type type)
            {
                if (type.IsEnum)
                    return Enum.Parse(type, value, true);
                // Markup extensions are not evaluated: a string property given {Binding ...} or
                // {StaticResource ...} gets that text as written, unlike Xamarin.Forms.
                if (type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(double))
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return null;  // looks (colours, fonts, sizes) are not modelled
            }
        }
    }
}
