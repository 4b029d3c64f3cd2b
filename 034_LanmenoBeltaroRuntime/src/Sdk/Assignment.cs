namespace Lanmeno.Beltaro.Runtime.SDK
{
    using Microsoft.CSharp.RuntimeBinder;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Lanmeno.Beltaro.Common.SDK.Extensions;
    using Lanmeno.Beltaro.Common.Sdk.Helpers;

    /// <summary>
    /// Converts an arbitrary runtime value into a target type by trying strategies in a fixed
    /// order: type converters, implicit operators, null handling, same-type copy, string coercion,
    /// primitive conversion, nullable wrapping, JSON or XML text, collections, and finally
    /// property-by-property copy.
    /// </summary>
    public static class Assignment
    {
        /// <summary>
        /// Assigns <paramref name="right"/> value to the <paramref name="left"/> variable or property.
        /// </summary>
        public static void Assign<TL>(TL left, Action<TL> setLeft, object right)
        {
            // Try user defined type conversion first
            if (TryTypeConverterAssignment<TL>(setLeft, right)) return;

            // Perform implicit operator assignment where available
            if (HasImplicitOperator<TL>(left, right))
            {
                PerformImplicitOperatorAssignment<TL>(left, setLeft, right);
                return;
            }

            // Handle null assignment
            if (right == null)
            {
                // If the type can be set to null:
                if (CanContainNull(typeof(TL)))
                {
                    // Set to null
                    setLeft(default(TL));
                    return;
                }
                // Otherwise, throw an exception
                throw new Exception("Cannot assign null to type [" + typeof(TL).Name + "].");
            }

            // The runtime type of an existing left value takes precedence over the declared TL, so
            // a derived instance is filled as its own type.
            Type leftType = left == null ? typeof(TL) : left.GetType();
            Type rightType = right.GetType();

            // We can always perform object assignment
            if (leftType == typeof(object))
            {
                // When TL is object, any right value is stored without conversion.
                setLeft((TL)right);
                return;
            }

            // If the types are the same, perform direct assignment
            if (leftType == rightType && !(right is ICollection))
            {
                // Collections are excluded here so that they fall through to the list and
                // dictionary branches below.
                setLeft((TL)right);
                return;
            }

            // Strings may be coerced to any type
            if (leftType == typeof(string))
            {
                // Primitives and enums use ToString; everything else is stored as its JSON text,
                // so a list of 1 and 2 becomes "[1,2]".
                if (rightType.IsPrimitiveType() || rightType.IsEnum)
                {
                    setLeft((TL)(object)right.ToString());
                    return;
                }
                var str = JsonConvert.SerializeObject(right);
                setLeft((TL)(object)str);
                return;
            }

            // Primitives may be coerced to other primitive types
            if (leftType.IsPrimitiveType() && rightType.IsPrimitiveType())
            {
                // Convert.ChangeType throws if the value does not fit, for example 300 into a
                // byte.
                setLeft((TL)Convert.ChangeType(right, leftType));
                return;
            }

            // We can not coerce a primitive to any other type
            if (leftType.IsPrimitiveType())
            {
                throw new Exception(string.Format("Cannot assign type [{0}] to type [{1}]", rightType.Name, leftType.Name));
            }

            // Handle assignment to nullable types
            if (leftType.IsNullableType(out Type underlying))
            {
                // The nullable is first given a default underlying value, then filled recursively
                // through a local setter before being handed back.
                left = (TL)Activator.CreateInstance(leftType, Activator.CreateInstance(underlying));
                Assign(left, value => left = value, right);
                setLeft(left);
                return;
            }

            // Create a new instance of the type if required
            if (left == null)
            {
                // Interfaces other than IEnumerable<T> or IList<T> cause CreateNewInstance to
                // throw here.
                left = CreateNewInstance<TL>();
            }

            // Handle Json or XML deserialization
            if (right is string)
            {
                if (JsonHelpers.IsValidJson((string)right))
                {
                    // A null result from JSON, such as the text "null", falls through to the XML
                    // and remaining branches.
                    var value = JsonConvert.DeserializeObject<TL>(right as string);
                    if (value != null)
                    {
                        Assign(left, val => setLeft(val), value);
                        return;
                    }
                }
                if (((string)right).IsXML())
                {
                    var rootName = "objects";
                    using (var stringReader = new StringReader(right as string))
                    using (XmlReader reader = XmlReader.Create(stringReader))
                    {
                        // Skips the XML declaration and whitespace so that rootName is the first
                        // real element name.
                        while (reader.Name == "xml" || reader.Name == string.Empty)
                        {
                            reader.Read();
                        }
                        rootName = reader.Name;
                    }
                    using (var stringReader = new StringReader(right as string))
                    using (XmlReader reader = XmlReader.Create(stringReader))
                    {
                        // The serializer root is set to the document's own root element so
                        // documents whose root does not match the type name still deserialize.
                        var serializer = xmlSerializers.GetOrAdd(Tuple.Create(typeof(TL), rootName), key => new XmlSerializer(key.Item1, new XmlRootAttribute(key.Item2)));
                        if (!serializer.CanDeserialize(reader))
                        {
                            // If the XML does not match TL, the method returns without calling
                            // setLeft, leaving the target unchanged.
                            return;
                        }
                        var value = serializer.Deserialize(reader);
                        if (value != null)
                        {
                            Assign(left, val => setLeft(val), value);
                            return;
                        }
                    }
                }
            }

            // Handle assignment of lists
            if (right is IEnumerable && !(right is string))
            {
                // Same-type cloneable collections, such as arrays, are copied through Clone rather
                // than shared.
                if (leftType == rightType && right is ICloneable)
                {
                    setLeft((TL)((ICloneable)right).Clone());
                    return;
                }
                else if (left is ICollection)
                {
                    // The generic arguments match only when both sides have the same count and
                    // each pair is identical; non-generic types match with zero arguments.
                    var genericArgumentsMatch = leftType.GenericTypeArguments.Length == rightType.GenericTypeArguments.Length;
                    for (int i = 0; i < leftType.GenericTypeArguments.Length && genericArgumentsMatch; i++)
                    {
                        genericArgumentsMatch = leftType.GenericTypeArguments[i] == rightType.GenericTypeArguments[i];
                    }

                    // Handle dictionary to dictionary assignment
                    if (right is IDictionary && left is IDictionary)
                    {
                        IDictionary dict = (IDictionary)left;
                        // The existing target dictionary is cleared and refilled in place, so any
                        // other holder of that instance sees the change.
                        dict.Clear();
                        foreach (var key in (right as IDictionary).Keys)
                        {
                            // When the generic arguments differ, each key and value is converted
                            // to the target's generic argument types.
                            if (genericArgumentsMatch || leftType.GenericTypeArguments.Length != 2)
                            {
                                dict.Add(key, (right as IDictionary)[key]);
                            }
                            else
                            {
                                dict.Add(TypeAssign(leftType.GenericTypeArguments[0], key), TypeAssign(leftType.GenericTypeArguments[1], (right as IDictionary)[key]));
                            }
                        }
                        setLeft((TL)(object)dict);
                        return;
                    }
                    // Handle list to array assignment
                    if (leftType.IsArray)
                    {
                        var elementType = leftType.GetElementType();
                        var items = new ArrayList();
                        foreach (var item in right as IEnumerable)
                        {
                            items.Add(TypeAssign(elementType, item));
                        }
                        var array = Array.CreateInstance(elementType, items.Count);
                        items.CopyTo(array);
                        setLeft((TL)(object)array);
                        return;
                    }
                    // Handle list to list assignment
                    if (right is IEnumerable && left is IList)
                    {
                        IList list = (IList)left;
                        list.Clear();
                        foreach (var item in right as IEnumerable)
                        {
                            if (genericArgumentsMatch)
                            {
                                list.Add(item);
                            }
                            else
                            {
                                // Mismatched element types are converted one by one; this assumes
                                // the target list has at least one generic argument.
                                list.Add(TypeAssign(leftType.GenericTypeArguments[0], item));
                            }
                        }
                        setLeft((TL)(object)list);
                        return;
                    }
                }
                // Handle dictionary to class assignment
                else if (right is IDictionary)
                {
                    IDictionary dict = right as IDictionary;
                    var elements = leftType.GetProperties();
                    // Try each field that has a return parameter in the destination type
                    foreach (var e in elements)
                    {
                        // If the field/ property has a key, map the value backwards
                        if (dict.Contains(e.Name))
                        {
                            try
                            {
                                // A property that is null on the target is seeded with an empty
                                // value of its type, where one can be made, so that the recursive
                                // assignment has a concrete type to work from.
                                Assign(e.GetValue(left) ?? CreateSeed(e.PropertyType), val => { e.SetValue(left, val); }, dict[e.Name]);
                            }
                            catch 
                            {
                                // ignore as this type of object wasn't included in data stream
                            }
                        }
                    }

                    setLeft(left);
                    return;
                }
                // Handle Json object to class assignment
                else if (right is JObject)
                {
                    // The JObject is flattened into nested dictionaries, lists and plain values
                    // before properties are mapped by name.
                    var value = ExtractJsonObjectToDictionary(right as JObject);
                    var elements = leftType.GetProperties();
                    // Try each field that has a return parameter in the destination type
                    foreach (var e in elements)
                    {
                        // If the field/ property has a key, map the value backwards
                        if (value.ContainsKey(e.Name))
                        {
                            try
                            {
                                Assign(e.GetValue(left) ?? CreateSeed(e.PropertyType), val => { e.SetValue(left, val); }, value[e.Name]);
                            }
                            catch
                            {
                                // ignore as this type of object wasn't included in data stream
                            }
                        }
                    }

                    setLeft(left);
                    return;
                }
                else
                {
                    throw new Exception(string.Format("Cannot assign type [{0}] to type [{1}]", rightType.Name, leftType.Name));
                }
            }
            else
            {
                // Non-enumerable objects are copied property by property into a new instance of
                // leftType.
                InnerAssign(leftType, val => left = (TL)val, right);
                setLeft(left);
            }
        }

        // Helper method for assignment of individual items when left is IEnumerable <typeparamref name="TL"/>
        private static dynamic TypeAssign(Type leftType, object right)
        {
            if (leftType.IsPrimitiveType())
            {
                // Item conversion for primitive element types, such as int or string, goes
                // straight through Convert.ChangeType.
                return Convert.ChangeType(right, leftType);
            }
            object target = Activator.CreateInstance(leftType);
            Assign<object>(target, value => { target = value; }, right);
            return target;
        }

        private static void InnerAssign(Type leftType, Action<object> setLeft, object right)
        {
            // Handle null assignment
            if (right == null)
            {
                setLeft(null);
                return;
            }

            // leftType must have a public parameterless constructor, otherwise Activator throws
            // here.
            object target = Activator.CreateInstance(leftType);

            if (right is string)
            {
                // An empty string yields a default-constructed instance; any other string that
                // reached this point cannot be mapped and throws.
                if (string.IsNullOrEmpty((string)right))
                {
                    setLeft(target);
                }
                else
                {
                    throw new Exception(string.Format("Cannot assign value [{0}] to type [{1}]", right, leftType.Name));
                }
            }

            // Get properties of source and destination
            var leftProperties = leftType.GetProperties();
            var rightProperties = right.GetType().GetProperties();

            // Try each field that has a return parameter in the destination type
            foreach (var leftProp in leftProperties)
            {
                // Properties are matched only by exact, case-sensitive name.
                var rightProp = rightProperties.FirstOrDefault(x => x.Name == leftProp.Name);
                if (rightProp != null)
                {
                    var rightVal = rightProp.GetValue(right);
                    // If these are primitive types, just assign left = right
                    if (leftProp.PropertyType.IsPrimitiveType() && rightProp.PropertyType.IsPrimitiveType() &&
                        rightProp.PropertyType.FullName == leftProp.PropertyType.FullName)
                    {
                        // Primitives of the identical type are copied directly without recursion.
                        leftProp.SetValue(target, rightVal);
                        continue;
                    }
                    // Otherwise, perform recursive assignment
                    object leftVal = leftProp.GetValue(target);
                    try
                    {
                        leftVal = leftVal ?? CreateSeed(leftProp.PropertyType);
                        Assign(leftVal, val => leftVal = val, rightVal);
                    }
                    catch { }
                    if (leftVal == null || leftProp.PropertyType.IsInstanceOfType(leftVal))
                    {
                        leftProp.SetValue(target, leftVal);
                    }
                }
            }
            setLeft(target);
        }

        private static Dictionary<string, object> ExtractJsonObjectToDictionary(JObject value)
        {
            var result = new Dictionary<string, dynamic>();
            foreach (var e in (IEnumerable)value)
            {
                // Duplicate property names would make Add throw.
                result.Add(((dynamic)e).Name, ExtractKeyValuePair(((dynamic)e).Value));
            }
            return result;
        }

        private static object ExtractKeyValuePair(object value)
        {
            if (value is JObject)
            {
                return ExtractJsonObjectToDictionary(value as JObject);
            }
            else if (value is IList)
            {
                var list = new List<object>();
                foreach (var item in value as IList)
                {
                    list.Add(ExtractKeyValuePair(item));
                }
                return list;
            }
            else if (value is JValue)
            {
                return (value as JValue).Value;
            }
            // Any JToken that is not an object, list or value, such as a raw or constructor token,
            // cannot be converted.
            throw new Exception("Cannot parse JSon");
        }

        /// <summary>
        /// Caches, per target type, the source types for which that target declares a public
        /// implicit operator, so reflection runs once per type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, List<Type>> implicitOperatorMappings
            = new ConcurrentDictionary<Type, List<Type>>();

        /// <summary>
        /// Caches XML serializers per target type and root element name.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, string>, XmlSerializer> xmlSerializers
            = new ConcurrentDictionary<Tuple<Type, string>, XmlSerializer>();

        private static bool IsPrimitiveType(this Type type)
        {
            // Treats string, decimal and DateTime as primitives alongside the CLR primitive types.
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static bool IsXML(this string value)
        {
            try
            {
                // Any text that XElement cannot parse, as well as null or empty text, counts as
                // not XML.
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }
                XElement.Parse(value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool TryTypeConverterAssignment<TL>(Action<TL> setLeft, object right)
        {
            if (right == null)
            {
                return false;
            }

            Type rightType = right.GetType();

            if (rightType.HasTypeConverter(out TypeConverter typeConverter) && typeConverter.CanConvertTo(typeof(TL)))
            {
                // The source type's converter is tried before the target type's converter.
                setLeft((TL)typeConverter.ConvertTo(right, typeof(TL)));
                return true;
            }

            if (typeof(TL).HasTypeConverter(out typeConverter) && typeConverter.CanConvertFrom(rightType))
            {
                setLeft((TL)typeConverter.ConvertFrom(right));
                return true;
            }

            return false;
        }

        private static bool HasImplicitOperator<TL>(TL left, object right)
        {
            if (right == null)
            {
                return false;
            }

            Type leftType = left == null ? typeof(TL) : left.GetType();
            Type rightType = right.GetType();

            if (leftType == rightType || IsPrimitiveType(leftType))
            {
                // If the types are equal, or left is a primitive type, return right as is
                return false;
            }

            // Only op_Implicit methods declared on the target type and returning it are
            // considered; operators declared on the source type are not found.
            return implicitOperatorMappings.GetOrAdd(leftType, key =>
                    new List<Type>(key
                        .GetMethods(BindingFlags.Public | BindingFlags.Static)
                        .Where(method => method.Name == "op_Implicit" && method.ReturnType == key)
                        .Select(method => method.GetParameters().Single().ParameterType))
                ).Contains(rightType);
        }

        private static void PerformImplicitOperatorAssignment<TL>(TL left, Action<TL> setLeft, object right)
        {
            Type leftType = left == null ? typeof(TL) : left.GetType();
            Type rightType = right.GetType();

            // The lookup is by the exact right type, matching the cached list check above.
            var method = leftType.GetMethod("op_Implicit", BindingFlags.Public | BindingFlags.Static, null, new Type[] { rightType }, null);
            var assignedValue = method.Invoke(null, new[] { right });
            setLeft((TL)assignedValue);
        }

        private static bool CanContainNull(Type type)
        {
            // If the object is not a value type, then it may hold a null value
            if (!type.IsValueType)
            {
                return true;
            }

            // If the type is nullable, it may hold a null value
            if (Nullable.GetUnderlyingType(type) != null)
            {
                return true;
            }

            return false;
        }

        private static object CreateSeed(Type type)
        {
            // Strings and arrays have no parameterless constructor and interfaces cannot be
            // instantiated, so these are seeded with an empty value or null.
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsInterface)
            {
                return null;
            }
            return Activator.CreateInstance(type);
        }

        private static T CreateNewInstance<T>()
        {
            Type typeOfT = typeof(T);
            if (typeOfT.IsArray)
            {
                return (T)(object)Array.CreateInstance(typeOfT.GetElementType(), 0);
            }
            if (typeOfT.IsInterface)
            {
                if (typeOfT.IsGenericType)
                {
                    // What if it's an interface? Let's just create an instance of List
                    if (typeOfT.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                        || typeOfT.GetGenericTypeDefinition() == typeof(IList<>))
                    {
                        // Interface targets of IEnumerable<T> or IList<T> are created as List<T>.
                        return (T)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeOfT.GetGenericArguments()[0]));
                    }
                }
                // Otherwise, just leave it to the user and throw an exception
                throw new Exception("Cannot create a new instance of [" + typeof(T).FullName + "].");
            }

            return Activator.CreateInstance<T>();
        }
    }
}
