namespace Lanmeno.Beltaro.Domain.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;

    /// <summary>
    /// Type extensions.
    /// </summary>
    public static class TypeExtensions
    {
        #region Vars

        /// <summary>
        /// Holds conversion information to avoid redoing conversion checks that have previously been done.
        /// </summary>
        private static HashSet<ConversionInfo> cachedConversions = new HashSet<ConversionInfo>();

        /// <summary>
        /// Holds the lock object for concurrency management.
        /// </summary>
        private static object lockObject = new object();

        #endregion

        #region Public methods

        /// <summary>
        /// Returns true if this type can be implicitly cast into [to].
        /// Based on https://stackoverflow.com/a/5676556.
        /// </summary>
        /// <param name="from">The IType instance to extend.</param>
        /// <param name="to">The target type.</param>
        /// <returns>Whether this type can be cast into the target type.</returns>
        public static bool IsImplicitlyCastableTo(this Type from, Type to)
        {
            bool @implicit;
            var result = from.IsCastableTo(to, out @implicit);
            // True only when the conversion exists and is implicit; explicit-only conversions
            // return false.
            return result && @implicit;
        }

        /// <summary>
        /// Returns true if this type can be cast into the target type using explicit or implicit casting.
        /// Based on https://stackoverflow.com/a/5676556.
        /// </summary>
        /// <exception cref="ArgumentNullException">If either from or to are null.</exception>
        /// <param name="from">This type.</param>
        /// <param name="to">The target type.</param>
        /// <param name="implicit">Whether or not the cast is implicit.</param>
        /// <returns>Whether or not [from] is castable to [to].</returns>
        public static bool IsCastableTo(this Type from, Type to, out bool @implicit)
        {
            if (from == null) throw new ArgumentNullException("from");
            if (to == null) throw new ArgumentNullException("to");

            // Check if to is assignable from from and return early if so
            if (to.IsAssignableFrom(from))
            {
                // Assignability covers identity, inheritance and interface conversions without
                // starting Roslyn.
                @implicit = true;
                return true;
            }
            @implicit = false;

            // This may build a compilation, which is costly, so results are cached per from/to
            // pair.
            ConversionInfo conversionInfo = GetConversionInfo(from, to);
            
            // Null conversion info (to is not a valid type for some reason)
            if (conversionInfo == null) return false;

            // Check whether a conversion exists for the type to from & to 
            if (conversionInfo.Conversion.Exists)
            {
                // Assume reference types verified by assignable to above
                if (conversionInfo.Conversion.IsNumeric || conversionInfo.Conversion.IsNullable)
                {
                    // The 2 check is against CSharpExtensions.IsImplicit(this Conversion conversion)
                    // Strangely, this does not contain a null check despite calling conversion.IsValid
                    // Which causes an exception for identity conversions such as int --> int.
                    // This is why isNumeric or is nullable is checked first.
                    if (conversionInfo.Conversion.IsExplicit || conversionInfo.Conversion.IsImplicit)
                    {
                        // Only numeric and nullable conversions get this far; for example int to
                        // long is implicit and long to int is explicit.
                        @implicit = conversionInfo.Conversion.IsImplicit;
                        return true;
                    }
                }
            }
            // Other conversions Roslyn finds, such as user-defined operators, are reported as not
            // castable.
            return false;
        }

        /// <summary>
        /// Gets the namespace-fully-qualified name of the type (in the exceptional case that it declared in an unnamed namespace, this returns the non-qualified type name).
        /// </summary>
        /// <remarks>
        /// Handles nested types and generics.
        /// </remarks>
        /// <param name="input">The Type to get the full name of.</param>
        /// <returns>The full name of the type.</returns>
        public static string GetFullName(this Type input)
        {
            // Helper for getting the C# qualified name of a single type
            Func<Type, string> getFullNameOfType = (Type type) => type.FullName.Replace('+', '.');

            // If the type is not generic, simply return the qualified name 
            if (!input.IsGenericType)
            {
                // Nested type names have '+' replaced by '.' so that they are valid C# syntax.
                return getFullNameOfType(input);
            }

            var sb = new StringBuilder();
            
            // Take the name without the `1 part, 
            sb.Append(getFullNameOfType(input.GetGenericTypeDefinition()).Substring(0, getFullNameOfType(input.GetGenericTypeDefinition()).LastIndexOf('`')));

            // Append a <
            sb.Append(input.GetGenericArguments().Aggregate("<", (aggregate, type) => aggregate + (aggregate == "<" ? "" : ",") + GetFullName(type)));

            // Append a >
            sb.Append(">");

            return sb.ToString();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets whether or not [from] and [to] are convertable.
        /// </summary>
        /// <param name="from">This type.</param>
        /// <param name="to">The target type.</param>
        /// <returns>The conversion as a <see cref="ConversionInfo"/> object.</returns>
        private static ConversionInfo GetConversionInfo(Type from, Type to)
        {
            ConversionInfo ci;

            if (TryGetCachedConversionInfo(from, to, out ci))
            {
                return ci;
            }

            var conversion = GetConversion(from, to);

            return AddConversionInfo(from, to, conversion);
        }

        /// <summary>
        /// Gets the conversion between two types.
        /// </summary>
        /// <param name="from">This type.</param>
        /// <param name="to">The target type.</param>
        /// <returns>The conversion.</returns>
        private static Conversion GetConversion(Type from, Type to)
        {
            // Two locals are declared so that Roslyn can bind both type names to symbols and
            // classify the conversion between them.
            SyntaxTree tree = SyntaxFactory.ParseSyntaxTree(
                $@"
class Program
{{
	static void Main()
	{{
		{from.GetFullName()} from;
		{to.GetFullName()} to;
	}}
}}");

            // Only the core library is referenced, so types from other assemblies bind as error
            // types and the classification fails.
            var compilation = CSharpCompilation.Create("Conversion")
                .AddReferences(MetadataReference.CreateFromFile(typeof(object).Assembly.Location))
                .AddSyntaxTrees(tree);

            var model = compilation.GetSemanticModel(tree);

            IEnumerable<VariableDeclaratorSyntax> variables = tree.GetRoot().DescendantNodes().OfType<VariableDeclaratorSyntax>();

            // Declaration order matters: the first declarator is from and the second is to.
            var fromType = ((ILocalSymbol)model.GetDeclaredSymbol(variables.First())).Type;
            var toType = ((ILocalSymbol)model.GetDeclaredSymbol(variables.Skip(1).First())).Type;

            return compilation.ClassifyConversion(fromType, toType);
        }

        /// <summary>
        /// Adds information regarding whether a conversion is possible between the specified types to the cache.
        /// </summary>
        /// <param name="from">This type.</param>
        /// <param name="to">The target type.</param>
        /// <param name="conversion">If conversion between to and from is possible.</param>
        /// <returns>The conversion info created and added to the cache.</returns>
        private static ConversionInfo AddConversionInfo(Type from, Type to, Conversion conversion)
        {
            lock (lockObject)
            {
                // If it is in the cache already, return it (we don't want to overwrite it as instances may be referenced elsewhere!)
                ConversionInfo conversionInfo;
                // The cache is checked again under the lock because another thread may have added
                // this pair since the unlocked lookup.
                if (TryGetCachedConversionInfoWithoutLock(from, to, out conversionInfo))
                {
                    return conversionInfo;
                }
                conversionInfo = new ConversionInfo() { FromFullName = from.FullName, ToFullName = to.FullName, Conversion = conversion };
                // The HashSet uses reference equality, so duplicates are prevented only by the
                // name check above, not by the set itself.
                cachedConversions.Add(conversionInfo);
                return conversionInfo;
            }
        }

        /// <summary>
        /// Tries to get a cached conversion info for the given type conversion pair.
        /// </summary>
        /// <param name="from">This type.</param>
        /// <param name="to">The target type.</param>
        /// <param name="conversionInfo">See <see cref="ConversionInfo"/></param>
        /// <returns>Whether or not a cached conversion info existed.</returns>
        private static bool TryGetCachedConversionInfo(Type from, Type to, out ConversionInfo conversionInfo)
        {
            lock (lockObject)
            {
                return TryGetCachedConversionInfoWithoutLock(from, to, out conversionInfo);
            }
        }

        /// <summary>
        /// Tries to get a cached conversion info for the given type conversion pair.
        /// Performs the same job as <see cref="TryGetCachedConversionInfo"/> but without locking.
        /// </summary>
        /// <param name="from">This type.</param>
        /// <param name="to">The target type.</param>
        /// <param name="conversionInfo">See <see cref="ConversionInfo"/></param>
        /// <returns>Whether or not a cached conversion info existed.</returns>
        private static bool TryGetCachedConversionInfoWithoutLock(Type from, Type to, out ConversionInfo conversionInfo)
        {
            // This is a linear scan matched on full names, so it grows with the cache;
            // SingleOrDefault would throw if a pair were ever stored twice.
            conversionInfo = cachedConversions.SingleOrDefault(c => c.FromFullName == from.FullName && c.ToFullName == to.FullName);
            return conversionInfo != null;
        }

        #endregion

        #region Nested types

        /// <summary>
        /// A conversion cache entry containing information about whether a from type can
        /// be converted to a to type.
        /// </summary>
        private class ConversionInfo
        {
            #region Properties

            /// <summary>
            /// Gets or sets the full name of the from type.
            /// </summary>
            public string FromFullName { get; set; }

            /// <summary>
            /// Gets or sets the full name of the to type.
            /// </summary>
            public string ToFullName { get; set; }

            /// <summary>
            /// Gets or sets the conversion between the from type and the to type.
            /// </summary>
            public Conversion Conversion { get; set; }
            #endregion
        }

        #endregion
    }
}
