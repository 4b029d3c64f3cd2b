/*
 * Serves as the abstract base for expressions that embed child expressions inside a larger text. A
 * subclass splits the source text into a template string and a sequence of child expressions, and
 * the base flattens the children's references, in child order, into one immutable list. When
 * compiling, a flat array of resolved reference values is split among the children by each child's
 * reference count before the subclass rebuilds the final text. Reference updates, refreshes and
 * equality all go through the children. The references are recomputed on every construction path,
 * including deserialization, and are never stored directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.TypePropertyHelpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents an expression that contains nested expressions in it (such as JSON, XML expressions, etc).
    /// </summary>
    [Serializable]
    public abstract class ComplexExpression : IExpression, ISerializable
    {
        private readonly string parsedExpression;

        public ComplexExpression(string expression, ScopedData scopedData)
        {
            // ExtractTemplatedExpression is abstract and runs here, before any derived constructor
            // body, so an override can only rely on its arguments.
            ExtractTemplatedExpression(expression, scopedData, out this.parsedExpression, out var expressions);

            this.Expressions = expressions;
            // This flattened order is the order that the resolved values passed to
            // GetCompiledExpression must follow.
            this.References = GetReferences(Expressions);
        }

        /// <summary>
        /// Used for internal cloning.
        /// </summary>
        protected ComplexExpression(string parsedExpression, IEnumerable<IExpression> expressions)
        {
            this.parsedExpression = parsedExpression;

            this.Expressions = expressions;
            this.References = GetReferences(Expressions);
        }

        protected ComplexExpression(SerializationInfo info, StreamingContext context)
        {
            // Only the template and the children are read back, and the references are rebuilt
            // from the children below.
            parsedExpression = info.GetString("parsedExpression");
            Expressions = (IEnumerable<IExpression>)info.GetValue("expressions", typeof(IEnumerable<IExpression>));

            this.References = GetReferences(Expressions);
        }

        /// <summary>
        /// Depends only on the template text. A null or empty template counts as empty even when
        /// children exist.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(this.parsedExpression);

        public bool HasReferences => this.References.Any();

        public IEnumerable<IReference> References { get; private set; }

        internal IEnumerable<IExpression> Expressions { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("parsedExpression", this.parsedExpression);
            info.AddValue("expressions", this.Expressions);
        }

        public string GetExpression()
        {
            return GetExpression(this.parsedExpression, this.Expressions);
        }

        public string GetCompiledExpression(string[] resolvedReferences, Func<ScopedData> getScopedData)
        {
            // For example, 3 references with 2 resolved values throws before any child is
            // compiled.
            if (this.References.Count() != resolvedReferences.Length)
                throw new Exception("The number of resolved values does not match the number of references.");

            return GetCompiledExpression(this.parsedExpression, GetExpressionReferences(resolvedReferences), getScopedData);
        }

        public IExpression UpdateReference(IReference @new, IReference old)
        {
            // The == on IReference compares object identity. When no reference matches, the same
            // instance is returned unchanged.
            if (this.References.Any((x) => x == old))
            {
                var newExpressions = new List<IExpression>();

                foreach (var expression in Expressions)
                {
                    // Every child receives the update, including children that do not hold the old
                    // reference.
                    newExpressions.Add(expression.UpdateReference(@new, old));
                }

                // The template is reused and only the children are replaced, through the subclass
                // factory.
                return CreateNew(parsedExpression, newExpressions);
            }

            return this;
        }

        public Task RefreshRuntimeValues(ScopedData scopedData)
        {
            var tasks = new List<Task>();

            foreach (var expression in Expressions)
            {
                tasks.Add(expression.RefreshRuntimeValues(scopedData));
            }

            // All children refresh concurrently. The returned task finishes when every child task
            // finishes and faults if any of them faults.
            return Task.WhenAll(tasks.ToArray());
        }

        protected abstract IExpression CreateNew(string parsedExpression, IEnumerable<IExpression> expressions);

        protected abstract string GetExpression(string parsedExpression, IEnumerable<IExpression> expressions);

        protected abstract string GetCompiledExpression(string parsedExpression, IEnumerable<Tuple<IExpression, string[]>> resolvedReferences, Func<ScopedData> getScopedData);

        protected abstract void ExtractTemplatedExpression(string expression, ScopedData scopedData, out string parsedExpression, out IEnumerable<IExpression> expressions);

        /// <summary>
        /// Note: property accessors are supported only for simple expressions (SomeType.PropertyName)
        /// </summary>
        public ITypePropertyReferenceParser GetTypePropertyReferenceParser(ITypeReference typeReference)
        {
            return new ComplexExpressionTypePropertyReferenceParser(this, typeReference);
        }

        public override string ToString()
        {
            return GetExpression();
        }

        public override bool Equals(object obj)
        {
            if (obj is ComplexExpression other)
            {
                // Both the template text and the child sequence must match.
                return other.parsedExpression == this.parsedExpression && EnumerableExtensions.ElementsAreEqual(other.Expressions, this.Expressions);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Taken from the parsed text, which Equals also compares, so equal instances hash the
            // same.
            return parsedExpression?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Slices the flat resolved array by each child's reference count. For example, children
        /// with 2, 0 and 1 references and values [a,b,c] get [a,b], [] and [c].
        /// </summary>
        private IEnumerable<Tuple<IExpression, string[]>> GetExpressionReferences(string[] resolvedReferences)
        {
            List<Tuple<IExpression, string[]>> expressionReferences = new List<Tuple<IExpression, string[]>>();
            var currentIndex = 0;

            foreach (var expression in this.Expressions)
            {
                var referenceCount = expression.References.Count();
                expressionReferences.Add(Tuple.Create(expression, resolvedReferences.Skip(currentIndex).Take(referenceCount).ToArray()));
                currentIndex += referenceCount;
            }

            return expressionReferences;
        }

        private static IEnumerable<IReference> GetReferences(IEnumerable<IExpression> expressions)
        {
            return expressions.SelectMany(ex => ex.References).ToImmutableList();
        }

        /// <summary>
        /// Works on the template text only. The factory picks the inner parser for that text, and
        /// each update yields a new expression that keeps the same children.
        /// </summary>
        private class ComplexExpressionTypePropertyReferenceParser : TypePropertyReferenceParser<ComplexExpression>
        {
            private ITypePropertyReferenceParser innerParser;

            public ComplexExpressionTypePropertyReferenceParser(ComplexExpression complexExpression, ITypeReference typeReference)
                : base(complexExpression, typeReference)
            {
                this.innerParser = TypePropertyReferenceParserFactory.Instance.GetTypePropertyReferenceParser(complexExpression.parsedExpression, typeReference);
            }

            public override IEnumerable<TypePropertyReference> GetTypePropertyReferences()
            {
                return this.innerParser.GetTypePropertyReferences();
            }

            public override object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old)
            {
                // The inner parser's result, cast to string, becomes the new template passed to
                // CreateNew.
                return Value.CreateNew((string)this.innerParser.UpdateTypePropertyReference(@new, old), Value.Expressions);
            }
        }
    }
}
