using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;

using System.Xaml;
using System.Xaml.Schema;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Markup;
using WindowsGame1.CityXaml_1_0_7;
using System.IO.Packaging;

namespace WindowsGame1
{
    public class FilesHelper
    {
        /// <summary>
        /// Save and load use this same part inside the package.
        /// </summary>
        static Uri uri = new Uri("/Content/City.xaml", UriKind.Relative);

        /// <summary>
        /// Converts game state into a format that can later be read by the DeserializeCity method.
        /// </summary>
        /// <param name="city"></param>
        /// <param name="fileName"></param>
        public static void SerializeCity(WindowsGame1.CityXaml_1_0_7.City city, string fileName)
        {
            using (Package package = Package.Open(fileName, FileMode.Create))
            {
                // The part stream is closed in the finally block whether or not writing succeeds.
                // SaveXaml has flushed the writer by then.
                Stream str = package.CreatePart(uri, "text/xml", CompressionOption.Normal).GetStream();
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;
                xws.NewLineChars = System.Environment.NewLine;
                xws.NewLineHandling = NewLineHandling.Replace;
                XmlWriter xw = XmlWriter.Create(str, xws);
                try
                {
                    SaveXaml(xw, city);
                }
                catch (ArgumentNullException)
                {
                    throw;
                }
                catch (SecurityException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
                finally { str.Close(); }
            }
        }

        /// <summary>
        /// Returns variable of type City
        /// </summary>
        public static CityXaml_1_0_7.City DeserializeCity(string fileName)
        {
            CityXaml_1_0_7.City city = null;
            // Mono's ZipPackage rewrites a package opened for writing, and so replaces a damaged or
            // foreign file with an empty package: open for reading only.
            using (Package package = Package.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                // GetPart throws when the package has no such part. This happens outside the try,
                // so that error does not get the "Error opening" wording.
                Stream s = package.GetPart(uri).GetStream();
                try
                {
                    Object o = LoadXaml(XmlReader.Create(s));

                    // Older file formats are read as their own types and converted through
                    // Upgrade.
                    if (o is CityXaml_1_0_7.City)
                        city = (CityXaml_1_0_7.City)o;
                    else if (o is CityXaml_1_0_7.City.ICanUpgradeFileFormat)
                        city = (o as CityXaml_1_0_7.City.ICanUpgradeFileFormat).Upgrade();
                    else
                        throw new Exception("Not a recognized file format.");
                }
                catch (ArgumentNullException ane)
                {
                    throw new Exception("Error opening saved traffic game: " + ane.Message, ane);
                }
                catch (System.Xaml.XamlObjectWriterException xe)
                {
                    throw new Exception("Error opening saved traffic game: " + xe.Message, xe);
                }
                catch (Exception e)
                {
                    throw new Exception("Error opening saved traffic game: " + e.Message, e);
                }
                finally
                {
                    s.Close();
                }
            }

            // Every path that leaves city null throws, so city is set here. Fixup runs only after
            // the whole graph has been read.
            city.FileName = fileName;
            city.Fixup();

            return city;
        }

        /// <summary>
        /// Writes an object graph as XAML the way LoadXaml reads it back, and flushes the writer.
        /// </summary>
        public static void SaveXaml(XmlWriter writer, object instance)
        {
            // Mono's System.Xaml ignores [DesignerSerializationVisibility(Hidden)], writes members
            // alphabetically (simple values after objects become element text its reader rejects),
            // drops the property element of get-only collections and writes DateTime.MinValue as
            // "": save through a schema context that mends these.
            var context = new MonoXamlSchemaContext(true);
            // Writing into an XDocument first lets attributes be rewritten before anything reaches
            // the output.
            var doc = new XDocument();
            using (var docWriter = doc.CreateWriter())
            using (var xamlWriter = new XamlXmlWriter(docWriter, context))
            {
                // Passing false leaves the writer open for the using block to close, which
                // completes the document.
                XamlServices.Transform(new XamlObjectReader(instance, context), xamlWriter, false);
            }
            // Mono's XamlXmlWriter prefixes a member inherited from a type of another namespace
            // (w:ID="1") and its reader skips such an attribute: write it unprefixed.
            foreach (XAttribute attr in doc.Descendants().Attributes().Where(a => a.Name.NamespaceName.StartsWith("clr-namespace:")).ToList())
            {
                XElement element = attr.Parent;
                attr.Remove();
                // SetAttributeValue replaces an unprefixed attribute of the same name if the
                // element already has one.
                element.SetAttributeValue(attr.Name.LocalName, attr.Value);
            }
            doc.Save(writer);
            // The caller owns the stream. Flushing here makes sure all the text reaches it before
            // the caller closes it.
            writer.Flush();
        }

        /// <summary>
        /// Reads an object graph written by SaveXaml (or by .NET Framework's XamlServices).
        /// </summary>
        public static object LoadXaml(XmlReader reader)
        {
            // false marks this context as loading, so get-only collections stay read-only and are
            // filled in place.
            var context = new MonoXamlSchemaContext(false);
            var xamlReader = new XamlXmlReader(reader, context);
            var writer = new XamlObjectWriter(context);
            while (xamlReader.Read())
            {
                // Every node is checked, including the nodes inside a reference (see the loop
                // below).
                checkAllowed(xamlReader);
                // Mono's XamlObjectWriter defers every x:Reference to the end of the document:
                // collection items are appended out of order and a dictionary key stays null. A
                // reference to an object already read is handed over where it stands.
                if (xamlReader.NodeType == XamlNodeType.StartObject && xamlReader.Type == XamlLanguage.Reference)
                {
                    var reference = new XamlNodeQueue(context);
                    string name = null;
                    int depth = 0;
                    // The loop starts on the reference's StartObject (depth 1) and stops at its
                    // matching EndObject. Nested objects raise and lower the depth in between. The
                    // name is taken from the Value node.
                    do
                    {
                        checkAllowed(xamlReader);
                        if (xamlReader.NodeType == XamlNodeType.Value)
                            name = xamlReader.Value as string;
                        else if (xamlReader.NodeType == XamlNodeType.StartObject)
                            depth++;
                        else if (xamlReader.NodeType == XamlNodeType.EndObject)
                            depth--;
                        reference.Writer.WriteNode(xamlReader);
                    }
                    while (depth > 0 && xamlReader.Read());

                    // FindName finds only objects already written. Otherwise the queued nodes are
                    // replayed unchanged, leaving the reference deferred as before.
                    object target = name == null ? null : writer.RootNameScope?.FindName(name);
                    if (target != null)
                    {
                        // The markup extension hands the found object over in place through
                        // ProvideValue.
                        XamlType resolved = context.GetXamlType(typeof(ResolvedReference));
                        writer.WriteStartObject(resolved);
                        writer.WriteStartMember(resolved.GetMember(nameof(ResolvedReference.Target)));
                        writer.WriteValue(target);
                        writer.WriteEndMember();
                        writer.WriteEndObject();
                    }
                    else
                    {
                        XamlServices.Transform(reference.Reader, writer, false);
                    }
                }
                else
                {
                    writer.WriteNode(xamlReader);
                }
            }
            // Close resolves any references still deferred. Result is the root object.
            writer.Close();
            return writer.Result;
        }

        /// <summary>
        /// Generic types are listed as open definitions; isAllowed checks a constructed type
        /// through its definition and each type argument.
        /// </summary>
        private static readonly HashSet<Type> allowedFrameworkTypes = new HashSet<Type>
        {
            typeof(string), typeof(Type), typeof(List<>), typeof(System.Collections.ObjectModel.ObservableCollection<>), typeof(Dictionary<,>),
            XamlLanguage.Null.UnderlyingType, XamlLanguage.Type.UnderlyingType, XamlLanguage.Reference.UnderlyingType
        };

        /// <summary>
        /// A file may build only the game's own types (from this assembly or one built on it, such
        /// as the front end's options) and the framework types its files hold, and may name no
        /// factory method, so that a file from elsewhere cannot run code.
        /// </summary>
        private static void checkAllowed(XamlXmlReader xamlReader)
        {
            // && binds before ||: the first test rejects an object of a disallowed type, the
            // second rejects any x:FactoryMethod member.
            if (xamlReader.NodeType == XamlNodeType.StartObject && !isAllowed(xamlReader.Type.UnderlyingType)
                || xamlReader.NodeType == XamlNodeType.StartMember && xamlReader.Member == XamlLanguage.FactoryMethod)
            {
                // On a StartMember node Type is null, so the message names the member instead.
                throw new XamlObjectWriterException("'" + (xamlReader.Type ?? (object)xamlReader.Member) + "' is not allowed in this file.");
            }
        }

        private static bool isAllowed(Type type)
        {
            Assembly own = typeof(FilesHelper).Assembly;
            if (type == null)
                return false;
            if (type.IsConstructedGenericType)
                return isAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(isAllowed);
            return type.IsPrimitive || allowedFrameworkTypes.Contains(type) || type.Assembly == own
                || type.Assembly.GetReferencedAssemblies().Any(name => name.FullName == own.FullName);
        }

        /// <summary>
        /// Stands in for an x:Reference whose object has already been read.
        /// </summary>
        private class ResolvedReference : MarkupExtension
        {
            public object Target { get; set; }

            public override object ProvideValue(IServiceProvider serviceProvider)
            {
                return Target;
            }
        }

        /// <summary>
        /// Gives the application's own types the member handling that .NET Framework's System.Xaml
        /// has and Mono's lacks.
        /// </summary>
        private class MonoXamlSchemaContext : XamlSchemaContext
        {
            /// <summary>
            /// This flag decides whether MonoXamlMember treats get-only collections as writable.
            /// </summary>
            public readonly bool Saving;
            private readonly Dictionary<Type, XamlType> types = new Dictionary<Type, XamlType>();

            public MonoXamlSchemaContext(bool saving)
                : base(assembliesInScope())
            {
                Saving = saving;
            }

            public override XamlType GetXamlType(Type type)
            {
                // Core-library and GAC types keep the base handling. Arrays always get a
                // MonoXamlType so that they are written as text.
                if (!type.IsArray && (type.Assembly == typeof(object).Assembly || type.Assembly.GlobalAssemblyCache))
                {
                    return base.GetXamlType(type);
                }
                XamlType xamlType;
                if (!types.TryGetValue(type, out xamlType))
                {
                    xamlType = new MonoXamlType(type, this);
                    // Cached per context, so a type maps to one XamlType instance for the whole
                    // save or load.
                    types.Add(type, xamlType);
                }
                return xamlType;
            }

            /// <summary>
            /// With a list of assemblies in scope, Mono finds a clr-namespace type by name only
            /// once it has met the type itself, so the name is resolved here.
            /// </summary>
            protected override XamlType GetXamlType(string xamlNamespace, string name, params XamlType[] typeArguments)
            {
                XamlType found = base.GetXamlType(xamlNamespace, name, typeArguments);
                if (found != null || !xamlNamespace.StartsWith("clr-namespace:"))
                {
                    return found;
                }
                string[] parts = xamlNamespace.Substring("clr-namespace:".Length).Split(';');
                // For "clr-namespace:A.B;assembly=C" this gives namespace "A.B" and assembly "C".
                // With no assembly= part, type stays null.
                string assemblyName = parts.Skip(1).Select(p => p.Trim()).Where(p => p.StartsWith("assembly=")).Select(p => p.Substring("assembly=".Length)).FirstOrDefault();
                int arity = typeArguments == null ? 0 : typeArguments.Length;
                // A generic name takes its CLR arity suffix: Foo with two type arguments is looked
                // up as "A.B.Foo`2".
                Type type = assemblyName == null ? null : OnAssemblyResolve(assemblyName)?.GetType(parts[0] + "." + name + (arity > 0 ? "`" + arity : ""));
                if (type != null && arity > 0)
                {
                    type = type.MakeGenericType(typeArguments.Select(t => t.UnderlyingType).ToArray());
                }
                return type == null ? null : GetXamlType(type);
            }

            /// <summary>
            /// Mono's XamlSchemaContext fails ("same key has already been added") on an assembly
            /// that maps one CLR namespace to several XML namespaces, as WindowsBase does, so such
            /// assemblies are left out of its scope.
            /// </summary>
            private static IEnumerable<Assembly> assembliesInScope()
            {
                var clrNamespaces = new HashSet<string>();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var mapped = assembly.GetCustomAttributes(typeof(XmlnsDefinitionAttribute), false)
                        .Cast<XmlnsDefinitionAttribute>().Select(d => d.ClrNamespace).ToList();
                    // An assembly is skipped if it repeats a CLR namespace in its own mappings, or
                    // maps one that an earlier assembly already took. Load order therefore decides
                    // which assembly keeps a namespace.
                    if (mapped.Distinct().Count() == mapped.Count && !mapped.Any(clrNamespaces.Contains))
                    {
                        clrNamespaces.UnionWith(mapped);
                        yield return assembly;
                    }
                }
            }
        }

        private class MonoXamlType : XamlType
        {
            // Mono's XamlType looks its members up again on every call; they are kept here.
            private List<XamlMember> allMembers;
            private readonly Dictionary<string, XamlMember> members = new Dictionary<string, XamlMember>();

            public MonoXamlType(Type type, MonoXamlSchemaContext context)
                : base(type, context)
            {
            }

            /// <summary>
            /// Drops hidden members and puts the members with a text form first, so that they are
            /// written as attributes.
            /// </summary>
            protected override IEnumerable<XamlMember> LookupAllMembers()
            {
                // The list is built on the first call. OrderBy is stable, so members keep their
                // order within each group. Text-convertible members that are neither collections
                // nor dictionaries come first.
                return allMembers ?? (allMembers = base.LookupAllMembers()
                    .Where(m => !isHidden(m))
                    .Select(wrap)
                    .OrderBy(m => m.TypeConverter != null && !m.Type.IsCollection && !m.Type.IsDictionary ? 0 : 1)
                    .ToList());
            }

            /// <summary>
            /// Mono writes an array through ArrayConverter as "Keys[] Array" and cannot write it
            /// item by item either, so an array is written as its items' text.
            /// </summary>
            protected override XamlValueConverter<TypeConverter> LookupTypeConverter()
            {
                if (UnderlyingType.IsArray)
                {
                    // For example, an int[] of 1, 2, 3 is written as "1, 2, 3".
                    return new XamlValueConverter<TypeConverter>(typeof(ArrayTextConverter<>).MakeGenericType(UnderlyingType.GetElementType()), this);
                }
                return base.LookupTypeConverter();
            }

            protected override XamlMember LookupMember(string name, bool skipReadOnlyCheck)
            {
                // The "+" suffix keeps the two read-only-check variants apart. A null lookup
                // result is cached too.
                string key = name + (skipReadOnlyCheck ? "+" : "");
                XamlMember member;
                if (!members.TryGetValue(key, out member))
                {
                    member = wrap(base.LookupMember(name, skipReadOnlyCheck));
                    members.Add(key, member);
                }
                return member;
            }

            private XamlMember wrap(XamlMember member)
            {
                var property = member?.UnderlyingMember as PropertyInfo;
                // Only ordinary properties are wrapped; attachable members, directives and
                // non-property members pass through.
                return property == null || member.IsAttachable || member.IsDirective ? member : new MonoXamlMember(property, (MonoXamlSchemaContext)SchemaContext);
            }

            private static bool isHidden(XamlMember member)
            {
                var attr = member.UnderlyingMember?.GetCustomAttributes(typeof(DesignerSerializationVisibilityAttribute), true)
                    .OfType<DesignerSerializationVisibilityAttribute>().FirstOrDefault();
                return attr != null && attr.Visibility == DesignerSerializationVisibility.Hidden;
            }
        }

        private class MonoXamlMember : XamlMember
        {
            private readonly bool saving;

            public MonoXamlMember(PropertyInfo property, MonoXamlSchemaContext context)
                : base(property, context)
            {
                saving = context.Saving;
            }

            /// <summary>
            /// A get-only collection is written under its property element, and read back by
            /// adding to the collection already there.
            /// </summary>
            protected override bool LookupIsReadOnly()
            {
                // && binds before ?:. Only when saving is a collection treated as writable, which
                // puts it under its own property element. Loading keeps it read-only, so items are
                // added to the existing collection.
                return saving && Type.IsCollection ? false : base.LookupIsReadOnly();
            }

            protected override XamlValueConverter<TypeConverter> LookupTypeConverter()
            {
                if (Type.UnderlyingType == typeof(DateTime))
                {
                    return new XamlValueConverter<TypeConverter>(typeof(RoundTripDateTimeConverter), Type);
                }
                return base.LookupTypeConverter();
            }

            protected override XamlValueConverter<ValueSerializer> LookupValueSerializer()
            {
                // Without a value serializer for DateTime, the round-trip type converter is what
                // gets used.
                return Type.UnderlyingType == typeof(DateTime) ? null : base.LookupValueSerializer();
            }
        }

        /// <summary>
        /// Writes a DateTime with every tick and its kind, and reads it back unchanged.
        /// </summary>
        private class RoundTripDateTimeConverter : DateTimeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string) && value is DateTime)
                {
                    // The "o" format keeps all seven fractional digits and the kind, so
                    // DateTime.MinValue is written as "0001-01-01T00:00:00.0000000".
                    return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string)
                {
                    // RoundtripKind restores the Kind that the "o" text carries.
                    return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                return base.ConvertFrom(context, culture, value);
            }
        }

        /// <summary>
        /// Writes an array as its items' text separated by commas, and reads it back.
        /// </summary>
        private class ArrayTextConverter<T> : TypeConverter
        {
            /// <summary>
            /// One item converter per element type, found once per converter instance.
            /// </summary>
            private readonly TypeConverter itemConverter = TypeDescriptor.GetConverter(typeof(T));

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                return destinationType == typeof(string);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                // An empty array is written as "". Item text must not contain commas, because
                // reading splits on every comma.
                return string.Join(", ", ((T[])value).Select(item => itemConverter.ConvertToInvariantString(item)));
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // RemoveEmptyEntries turns "" back into an empty array.
                return ((string)value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(item => (T)itemConverter.ConvertFromInvariantString(item.Trim())).ToArray();
            }
        }
    }
}
