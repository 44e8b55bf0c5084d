/*
 * Turns an IPersistable object graph into an XML element tree and back, by reflection over its
 * public read-write properties. Write names the root element, WriteObject emits one child per
 * non-null persisted property, and WriteValue recurses by kind: simple values become text,
 * persistables nest, and dictionaries and lists become repeated elements. Read loads the whole
 * element, and ReadValue mirrors that dispatch, creating instances and filling them through
 * ReadObject and ReadItems. Both directions share PersistedProperties and the item-type helpers,
 * so the element name or type chosen on writing is exactly what reading looks for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using RalnoTo.Common.Persistence.Attribute.Xml;

namespace RalnoTo.Common.Persistence
{
    /// <summary>
    /// Attribute-driven XML persister: an object becomes an element named by its XmlRoot (else its class name)
    /// holding one element per persisted property. Dictionaries hold Entry/Key/Value elements, lists Item
    /// elements. A value whose type is not the declared one says so in a persistableType attribute of the
    /// form "Full.Type.Name@assembly.dll".
    /// </summary>
    internal class XmlPersister : IPersister
    {
        /// <summary>
        /// Carries the runtime type whenever it differs from the declared type, so that reading can
        /// build the same subclass or collection.
        /// </summary>
        private const string TypeAttribute = "persistableType";
        /// <summary>
        /// Marks a null item inside a dictionary or list; a null property is left out entirely
        /// instead.
        /// </summary>
        private const string NullAttribute = "null";
        /// <summary>
        /// Invariant formatting keeps numbers and dates identical whatever the machine's locale, on
        /// both writing and reading.
        /// </summary>
        private static readonly CultureInfo _culture = CultureInfo.InvariantCulture;

        public void Write(IPersistable persistable, ILocation location)
        {
            Type type = persistable.GetType();
            XmlRootAttribute root = (XmlRootAttribute)System.Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute));
            // Without XmlRoot the class name is used, so renaming the class changes the root
            // element name of new files.
            XElement element = new XElement(root != null ? root.ElementName : type.Name);
            // The root element gets no persistableType attribute, so Read must be given the
            // concrete type to build.
            WriteObject(element, persistable);

            // Disposing the writer flushes it, so the document is complete at the location only
            // once this block ends.
            using (XmlWriter writer = location.CreateWriter())
            {
                new XDocument(element).WriteTo(writer);
            }
        }

        public object Read(ILocation location, Type type)
        {
            XElement element;
            using (XmlReader reader = location.CreateReader())
            {
                // The whole element is loaded before the reader is disposed, so the parsing below
                // no longer touches the location.
                element = XElement.Load(reader);
            }
            return ReadValue(element, type);
        }

        #region Writing

        private static void WriteObject(XElement element, object persistable)
        {
            foreach (KeyValuePair<string, PropertyInfo> property in PersistedProperties(persistable.GetType()))
            {
                // A null property gets no element at all; on reading, such a property keeps
                // whatever value its constructor gave it.
                object value = property.Value.GetValue(persistable, null);
                if (value != null)
                {
                    XElement child = new XElement(property.Key);
                    WriteValue(child, property.Value.PropertyType, value);
                    element.Add(child);
                }
            }
        }

        private static void WriteValue(XElement element, Type declaredType, object value)
        {
            if (value == null)
            {
                element.SetAttributeValue(NullAttribute, "true");
                return;
            }

            Type type = value.GetType();
            // For example, a List<object> holding an int writes that Item with the int's full type
            // name and assembly, because its runtime type is not object. The same holds for the
            // keys and values of a non-generic dictionary, whose declared types fall back to
            // object.
            if (type != declaredType)
            {
                element.SetAttributeValue(TypeAttribute, type.FullName + "@" + type.Assembly.GetName().Name + ".dll");
            }

            if (IsSimple(type))
            {
                element.Value = SimpleToString(value);
            }
            else if (value is IPersistable)
            {
                WriteObject(element, value);
            }
            else if (value is IDictionary)
            {
                // Key and value types come from the IDictionary<,> interface, or are object for a
                // non-generic dictionary.
                Type[] itemTypes = DictionaryTypes(type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    XElement key = new XElement("Key");
                    WriteValue(key, itemTypes[0], entry.Key);
                    XElement item = new XElement("Value");
                    WriteValue(item, itemTypes[1], entry.Value);
                    // Each pair becomes an Entry with Key and Value children; a null value gets
                    // null="true".
                    element.Add(new XElement("Entry", key, item));
                }
            }
            else if (value is IList)
            {
                // Arrays implement IList, so they are written here as Item elements too, and
                // ReadValue rebuilds them.
                Type itemType = ListItemType(type);
                foreach (object listItem in (IList)value)
                {
                    XElement item = new XElement("Item");
                    WriteValue(item, itemType, listItem);
                    element.Add(item);
                }
            }
            else
            {
                // Any other type, such as a non-simple struct like Guid or TimeSpan, stops the
                // write with this exception.
                throw new NotSupportedException("The XML persister cannot write a value of type " + type.FullName + ".");
            }
        }

        private static string SimpleToString(object value)
        {
            if (value is double || value is float)
            {
                // The R format writes enough digits for the parsed value to equal the original, so
                // 0.1 reads back exactly as 0.1.
                return ((IFormattable)value).ToString("R", _culture);
            }
            if (value is DateTime)
            {
                // The o format keeps the DateTime kind, which ReadValue restores with
                // RoundtripKind.
                return ((DateTime)value).ToString("o", _culture);
            }
            // Enums come out here as their member names, and Enum.Parse reads them back.
            return Convert.ToString(value, _culture);
        }

        #endregion

        #region Reading

        private static object ReadValue(XElement element, Type declaredType)
        {
            // Only the exact text true counts; any other value of this attribute is ignored.
            if ((string)element.Attribute(NullAttribute) == "true")
            {
                return null;
            }

            Type type = declaredType;
            string typeName = (string)element.Attribute(TypeAttribute);
            if (typeName != null)
            {
                type = ResolveType(typeName);
                // The named type must fit the declared type and be one of the kinds this class can
                // read; otherwise reading stops before any instance is created.
                if (!declaredType.IsAssignableFrom(type) || !(IsSimple(type) || typeof(IPersistable).IsAssignableFrom(type)
                    || typeof(IDictionary).IsAssignableFrom(type) || typeof(IList).IsAssignableFrom(type)))
                {
                    throw new TypeLoadException("The persisted type " + typeName + " is not one that can be read as " + declaredType.FullName + ".");
                }
            }

            // String, enum and DateTime need their own parsing; the remaining simple types go
            // through Convert.ChangeType with the invariant culture.
            if (type == typeof(string))
            {
                return element.Value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, element.Value);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(element.Value, _culture, DateTimeStyles.RoundtripKind);
            }
            if (IsSimple(type))
            {
                // For example, a bool written as True and a decimal written as 1.5 both convert
                // back here.
                return Convert.ChangeType(element.Value, type, _culture);
            }

            // Arrays have no parameterless constructor and have a fixed size, so the items are
            // gathered first and then copied into an array of the element type.
            if (type.IsArray)
            {
                ArrayList items = new ArrayList();
                ReadItems(element, type, items);
                return items.ToArray(type.GetElementType());
            }

            // The true argument lets a non-public parameterless constructor be used; a type
            // without one throws here.
            object instance = Activator.CreateInstance(type, true);
            if (instance is IPersistable)
            {
                ReadObject(element, instance);
            }
            else if (instance is IDictionary)
            {
                Type[] itemTypes = DictionaryTypes(type);
                IDictionary dictionary = (IDictionary)instance;
                foreach (XElement entry in element.Elements("Entry"))
                {
                    // Assigning through the indexer means a later Entry with an equal key replaces
                    // an earlier one instead of failing.
                    dictionary[ReadValue(entry.Element("Key"), itemTypes[0])] = ReadValue(entry.Element("Value"), itemTypes[1]);
                }
            }
            else if (instance is IList)
            {
                ReadItems(element, type, (IList)instance);
            }
            else
            {
                throw new NotSupportedException("The XML persister cannot read a value of type " + type.FullName + ".");
            }
            return instance;
        }

        private static void ReadItems(XElement element, Type listType, IList list)
        {
            // Items of an untyped list were written with persistableType, since their runtime type
            // differs from object, and that attribute is what lets them be read back here.
            Type itemType = ListItemType(listType);
            foreach (XElement item in element.Elements("Item"))
            {
                list.Add(ReadValue(item, itemType));
            }
        }

        private static void ReadObject(XElement element, object persistable)
        {
            foreach (KeyValuePair<string, PropertyInfo> property in PersistedProperties(persistable.GetType()))
            {
                // Elements are found by the same names PersistedProperties gave on writing;
                // unknown elements are ignored, and a missing one leaves its property untouched.
                XElement child = element.Element(property.Key);
                if (child != null)
                {
                    property.Value.SetValue(persistable, ReadValue(child, property.Value.PropertyType), null);
                }
            }
        }

        /// <summary>
        /// Finds a type named as "Full.Type.Name@assembly.dll": among the loaded assemblies, else in the
        /// named assembly, loaded by name.
        /// </summary>
        private static Type ResolveType(string typeName)
        {
            int at = typeName.LastIndexOf('@');
            string name = at < 0 ? typeName : typeName.Substring(0, at);
            string assemblyFile = at < 0 ? null : typeName.Substring(at + 1);

            // Loaded assemblies are searched first, and the first one that defines the name wins,
            // whatever assembly the attribute names.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type found = assembly.GetType(name);
                if (found != null)
                {
                    return found;
                }
            }

            if (assemblyFile != null)
            {
                // Assembly.Load takes an assembly name, so the .dll extension is dropped first.
                Assembly assembly = Assembly.Load(Path.GetFileNameWithoutExtension(assemblyFile));
                Type found = assembly.GetType(name);
                if (found != null)
                {
                    return found;
                }
            }
            throw new TypeLoadException("The persisted type " + typeName + " cannot be found.");
        }

        #endregion

        #region Type helpers

        private static IEnumerable<KeyValuePair<string, PropertyInfo>> PersistedProperties(Type type)
        {
            XmlDefaultAttribute defaults = (XmlDefaultAttribute)System.Attribute.GetCustomAttribute(type, typeof(XmlDefaultAttribute));
            // With XmlDefault(Ignore = true), unmarked properties are skipped; without it, every
            // eligible property is persisted.
            bool onlyMarked = defaults != null && defaults.Ignore;

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // A value must be read on writing and set on reading, so read-only, write-only and
                // indexed properties are skipped; XmlIgnore removes a property even when it also
                // carries XmlElement.
                if (property.GetGetMethod() == null || property.GetSetMethod() == null
                    || property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(XmlIgnoreAttribute), true))
                {
                    continue;
                }

                XmlElementAttribute element = (XmlElementAttribute)System.Attribute.GetCustomAttribute(property, typeof(XmlElementAttribute));
                if (element == null && onlyMarked)
                {
                    continue;
                }
                // The yielded name is the element name that both WriteObject and ReadObject use.
                yield return new KeyValuePair<string, PropertyInfo>(element != null ? element.ElementName : property.Name, property);
            }
        }

        private static bool IsSimple(Type type)
        {
            // Decimal, DateTime and string are not primitive, so they are listed by name; this is
            // what sends them to SimpleToString and to the text branches of ReadValue.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static Type[] DictionaryTypes(Type type)
        {
            Type generic = GenericInterface(type, typeof(IDictionary<,>));
            return generic != null ? generic.GetGenericArguments() : new Type[] { typeof(object), typeof(object) };
        }

        private static Type ListItemType(Type type)
        {
            Type generic = GenericInterface(type, typeof(IList<>));
            return generic != null ? generic.GetGenericArguments()[0] : typeof(object);
        }

        /// <summary>
        /// Returns the first implemented interface built from the given generic definition, or
        /// null.
        /// </summary>
        private static Type GenericInterface(Type type, Type definition)
        {
            foreach (Type candidate in type.GetInterfaces())
            {
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == definition)
                {
                    return candidate;
                }
            }
            return null;
        }

        #endregion
    }
}
