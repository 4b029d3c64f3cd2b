using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain.Expressions;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.TypePropertyHelpers;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// This class represents a compilable C# expression.
    /// </summary>
    [Serializable()]
    public class CSharpExpression : IExpression, ICompilableExpression, ISerializable,
        ICustomPersistence<CSharpExpressionData>, IExtendedCustomPersistenceReader<ScopedData>
    {
        // The parsed expression before the references in the expression were replaced by placeholders.
        private string parsedExpression;

        // The expression after the references in the parsed expression has been replaced by placeholders.
        private string compiledExpression;

        // The resulting type of the compiled expression.
        private ResultType resultType;

        // Task that is used to calculate runtime values.
        private Task calculatingRuntimeValues;

        // Cancellation token source for calculating runtime values.
        private CancellationTokenSource tokenSource;

        #region Constructors

        /// <summary>
        /// This constructor is required for deserialization only and should not be used.
        /// </summary>
        protected CSharpExpression() { }

        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        /// <param name="info">Specifies where the serialized values are stored.</param>
        /// <param name="context">The streaming context for this object.</param>
        protected CSharpExpression(SerializationInfo info, StreamingContext context)
        {
            // Key names must match those written in GetObjectData exactly, or deserialization of
            // stored expressions will throw or lose values.
            parsedExpression = info.GetString("ParsedExpression");
            var references = (IList<IReference>)info.GetValue("References", typeof(IList<IReference>));
            // Converted to an immutable list so later reads cannot be affected by changes to the
            // deserialized list.
            References = references.ToImmutableList();
            resultType = (ResultType)info.GetValue("ResultType", typeof(ResultType));
            compiledExpression = info.GetString("CompiledExpression");
        }

        private CSharpExpression(string parsedExpression, IEnumerable<IReference> references)
        {
            this.parsedExpression = parsedExpression;
            References = references.ToImmutableList();

            // A fresh expression starts as NotCalculated with the compiled text equal to the
            // parsed text, so the first request for a result type or compiled text triggers a
            // calculation.
            ResetRuntimeValues();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Whether this expression is completely empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(parsedExpression.ToLiteral());

        /// <summary>
        /// Whether this expression has at least one reference.
        /// </summary>
        public bool HasReferences => References.Any();

        /// <summary>
        /// Gets the references in this expression.
        /// </summary>
        public IEnumerable<IReference> References { get; private set; }

        /// <summary>
        /// Whether the expression is assignable.
        /// </summary>
        public bool IsAssignable
        {
            get
            {
                // Only a single reference standing alone can be a target of assignment; system
                // variables, settings and read-only references are excluded.
                if (References.Count() == 1 && IsSimpleExpression)
                {
                    var reference = References.First();
                    return !(reference is SystemVariableReference) &&
                           !reference.FullName.StartsWith(ResourceIds.Settings) &&
                           !reference.Access.Equals(AccessType.Read);
                }
                return false;
            }
        }

        /// <summary>
        /// Whether the expression is readable.
        /// </summary>
        public bool IsReadable
        {
            get
            {
                // An expression that is not a lone reference is always readable; a lone reference
                // is readable only when its access is Read or ReadWrite.
                if (References.Count() == 1 && IsSimpleExpression)
                    return References.First().Access.Equals(AccessType.Read) || References.First().Access.Equals(AccessType.ReadWrite) ? true : false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Whether the expression is a simple reference, i.e. it doesn't contain anything else.
        /// </summary>
        public bool IsSimpleExpression =>
            !References.Any() ||
            (References.Count() == 1 && GetExpression().Trim() == References.First().FullName);

        /// <summary>
        /// Whether the runtime value calculation has been completed successfully.
        /// </summary>
        public bool HasSuccessResult => resultType != null && resultType.Status == ResultStatus.Success;

        /// <summary>
        /// Whether the runtime value calculation has failed and provides the error message.
        /// </summary>
        /// <param name="failureMessage">The error message if it has failed.</param>
        /// <returns>Whether the runtime value calculation has failed.</returns>
        public bool HasFailureResult(out string failureMessage)
        {
            // Assumes resultType has been set; a freshly loaded or constructed expression always
            // has one, at least NotCalculated.
            failureMessage = resultType.Message;
            return resultType.Status == ResultStatus.Failure;
        }

        // If this expression is busy calculating it's runtime values, regardless of the result.
        private bool IsBusyCalculatingRuntimeValues => calculatingRuntimeValues != null;

        /// <summary>
        /// A unique object identifier for the persistence system.
        /// </summary>
        public string ObjectIdentifier => null;
        #endregion

        #region ICustomPersistence members

        /// <summary>
        /// Gets the data that should be persisted.
        /// </summary>
        /// <param name="serializer">The serializer to serialize the Data portion.</param>
        /// <returns>A data object.</returns>
        public CSharpExpressionData GetData(ISerializer serializer)
        {
            // The raw expression is saved with references written out in full, so loading can
            // re-parse it against whatever references are then in scope.
            return new CSharpExpressionData(GetExpression(), compiledExpression, resultType);
        }

        /// <summary>
        /// Populates this object from the given data. This does not get called for objects loaded with
        /// actual data, <see cref="IExtendedCustomPersistenceReader{TContext}.PopulateFromExtendedData(TContext)"/>
        /// is called instead. It will only be called if no extended data is available.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="serializer">The serializer to deserialize serialized Data.</param>
        public void PopulateFromData(CSharpExpressionData data, ISerializer serializer)
        {
            parsedExpression = data.Expression;
            // No scope is available here, so references stay empty until PopulateFromExtendedData
            // re-parses the text.
            References = Enumerable.Empty<IReference>();
            compiledExpression = data.CompiledExpression;
            resultType = data.ResultType;
        }

        /// <summary>
        /// Populates this object from the given extended data.
        /// </summary>
        /// <param name="scopedData">The extended data.</param>
        /// <param name="serializer">The serializer to deserialize serialized Data.</param>
        public void PopulateFromExtendedData(ScopedData scopedData, ISerializer serializer)
        {
            // The stored text holds full reference names; parsing turns them back into
            // placeholders and reference objects from the current scope.
            var parsedExpressionInfo = Resolver.Get<IExpressionParser>()
                .Parse(parsedExpression, scopedData.References.ToImmutableArray());

            parsedExpression = parsedExpressionInfo.ParsedExpression;
            References = parsedExpressionInfo.References.Cast<IReference>().ToImmutableList();

            // Results saved as Success or Failure are reused; only an uncalculated expression
            // starts a new compilation.
            if (resultType.Status == ResultStatus.NotCalculated)
                RefreshRuntimeValues(scopedData);
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ParsedExpression", parsedExpression);
            info.AddValue("References", References.ToList());
            info.AddValue("ResultType", resultType);
            info.AddValue("CompiledExpression", compiledExpression);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the raw expression. For example, if the expression is @e["VAR1"], the @e["VAR1"] object will be returned.
        /// </summary>
        /// <returns>The raw expression as a string.</returns>
        public string GetExpression()
        {
            // The parsed text uses format placeholders such as {0}; each is replaced by the
            // matching reference's full name in list order, so the order of References must stay
            // aligned with the placeholders.
            return string.Format(parsedExpression,
                References.Select(r => r.FullName).ToArray()).ToLiteral();
        }

        /// <summary>
        /// Returns a string that represents this expression.
        /// </summary>
        /// <returns>A string representation of this expression.</returns>
        public override string ToString()
        {
            return GetExpression().ToExpression();
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            CSharpExpression cSharpExpression = obj as CSharpExpression;

            return cSharpExpression != null &&
                cSharpExpression.parsedExpression == parsedExpression &&
                cSharpExpression.References.ElementsAreEqual(References);
        }

        /// <summary>
        /// Hash function for this object.
        /// </summary>
        public override int GetHashCode()
        {
            // Taken from the parsed text, which Equals also compares, so equal expressions hash
            // the same.
            return parsedExpression?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Gets the compiled expression.
        /// For example: Convert.ToString([1])
        /// </summary>
        /// <param name="resolvedReferences">An array of resolved references that will be inserted into the expression.</param>
        /// <param name="getScopedData">The function that gets the scoped data.</param>
        /// <param name="conversionStrategy">The conversion strategy to use.</param>
        /// <returns>The compiled expression.</returns>
        public string GetCompiledExpression(string[] resolvedReferences,
            Func<ScopedData> getScopedData, IConversionStrategy conversionStrategy)
        {
            // Blocks until any pending calculation finishes, so the compiled text read next is the
            // current one.
            EnsureLatestRuntimeValuesCalculated(getScopedData);
            // resolvedReferences fill the compiled placeholders by position; fewer entries than
            // placeholders makes string.Format throw.
            return string.Format(compiledExpression, resolvedReferences).ToLiteral();
        }

        /// <summary>
        /// Gets the resulting type from an expression.
        /// </summary>
        /// <param name="getScopedData">The function that gets the scoped data.</param>
        /// <returns>The resulting type.</returns>
        public ITypeReference GetResultType(Func<ScopedData> getScopedData)
        {
            EnsureLatestRuntimeValuesCalculated(getScopedData);

            if (resultType.Status != ResultStatus.Success)
                return null;

            return resultType.Type;
        }

        /// <summary>
        /// Update all references in this expression.
        /// </summary>
        /// <param name="new">The new reference.</param>
        /// <param name="old">The old reference.</param>
        /// <returns>A new <see cref="CSharpExpression"/> object with updated references.</returns>
        public IExpression UpdateReference(IReference @new, IReference old)
        {
            // Reference identity, not value equality, decides whether this expression uses the old
            // reference; if not, the same instance is returned unchanged.
            if (References.Any(x => x == old))
            {
                var newReferences = new List<IReference>();
                foreach (var r in References)
                {
                    newReferences.Add(r == old ? @new : r);
                }

                var updatedExpression = new CSharpExpression(parsedExpression, newReferences);

                // When the type is unchanged and both references are valid, the old compile
                // results still hold, so recompilation is skipped.
                if (ResultTypesEqual(@new, old))
                {
                    // Overwrites the NotCalculated state set by the constructor, so later callers
                    // do not trigger a recompilation.
                    updatedExpression.CopyRuntimeResults(this);
                }

                return updatedExpression;
            }

            return this;
        }

        /// <summary>
        /// Gets a parser for obtaining references to a reference type's properties.
        /// </summary>
        /// <param name="typeReference">The type reference whose properties are to be parsed.</param>
        /// <returns>The type property reference parser.</returns>
        public ITypePropertyReferenceParser GetTypePropertyReferenceParser(ITypeReference typeReference)
        {
            return new SimpleTypePropertyReferenceParser();
        }

        /// <summary>
        /// Starts the process to refresh the runtime values. This creates a new task to complete the process of
        /// refreshing the runtime values asynchronously, stores the task and then returns.
        /// </summary>
        /// <param name="scopedData">The scoped data</param>
        public Task RefreshRuntimeValues(ScopedData scopedData)
        {
            // If a compilation is in progress, cancel that compilation
            if (IsBusyCalculatingRuntimeValues)
            {
                // The replaced task keeps running until it observes cancellation; the new task
                // creates its own token source.
                tokenSource.Cancel();
            }

            // Start calculating runtime values
            calculatingRuntimeValues = CalculateRuntimeValues(scopedData);

            return calculatingRuntimeValues;
        }

        /// <summary>
        /// This is the main factory method that should be used to acquire new cSharp expressions.
        /// </summary>
        public static CSharpExpression Create(string expression, ScopedData scopedData)
        {
            var parsedExpressionInfo = Resolver.Get<IExpressionParser>()
                .Parse(expression, scopedData.References.ToImmutableArray());

            var cSharpExpression = new CSharpExpression(parsedExpressionInfo.ParsedExpression,
                parsedExpressionInfo.References.Cast<IReference>());
            // Reuses the parse just done rather than parsing again against scope.
            cSharpExpression.calculatingRuntimeValues = cSharpExpression.CalculateRuntimeValues(parsedExpressionInfo);

            return cSharpExpression;
        }
        #endregion

        #region Private Methods

        private void EnsureLatestRuntimeValuesCalculated(Func<ScopedData> getScopedData)
        {
            // If there is no compiled expression, run expression refresh 
            if (!IsBusyCalculatingRuntimeValues &&
                resultType.Status == ResultStatus.NotCalculated)
            {
                // getScopedData is only invoked when a calculation is actually needed, keeping
                // scope collection lazy.
                RefreshRuntimeValues(getScopedData());
            }

            WaitTillRuntimeValuesAreCalculated();
        }

        private void ResetRuntimeValues()
        {
            resultType = ResultType.CreateNotCalculated();
            compiledExpression = parsedExpression;
        }

        private void WaitTillRuntimeValuesAreCalculated()
        {
            if (IsBusyCalculatingRuntimeValues)
            {
                // Blocking wait; a compile exception or cancellation surfaces here as an
                // AggregateException.
                try
                {
                    calculatingRuntimeValues.Wait();
                }
                finally
                {
                    // Cleared after completion so IsBusyCalculatingRuntimeValues reflects only an
                    // outstanding calculation.
                    calculatingRuntimeValues = null;
                }
            }
        }

        private async Task CalculateRuntimeValues(ScopedData scopedData)
        {
            // Rebuilt from full reference names so renamed or replaced references in scope are
            // picked up by the new parse.
            var expression = GetExpression();

            // Parse the complete expression string to re-establish references
            var parsedExpressionInfo = Resolver.Get<IExpressionParser>()
                .Parse(expression, scopedData.References.ToImmutableArray());

            await CalculateRuntimeValues(parsedExpressionInfo).ConfigureAwait(false);
        }

        private async Task CalculateRuntimeValues(IParsedExpressionInfo parsedExpressionInfo)
        {
            // Reset before compiling so a partial or earlier result is never mistaken for the new
            // one.
            ResetRuntimeValues();

            tokenSource = new CancellationTokenSource();

            if (parsedExpressionInfo.IsSyntaxValid)
            {
                // Compile the expression to work out the resulting type and populate generated types
                var compiledExpressionInfo = await Resolver.Get<IExpressionCompiler>()
                    .CompileAsync(parsedExpressionInfo, tokenSource.Token).ConfigureAwait(false);

                compiledExpression = compiledExpressionInfo.CompiledExpression;
                resultType = compiledExpressionInfo.IsSuccess
                    ? ResultType.CreateSuccess(compiledExpressionInfo.Type)
                    : ResultType.CreateFailure(compiledExpressionInfo.ErrorMessage);
            }
            else
            {
                // Resulting type is undefined
                resultType = ResultType.CreateFailure("Expression contains invalid syntax.");
            }
        }

        /// <summary>
        /// Takes over only the computed results; text and references come from the new expression.
        /// </summary>
        private void CopyRuntimeResults(CSharpExpression oldExpression)
        {
            resultType = oldExpression.resultType;
            compiledExpression = oldExpression.compiledExpression;
        }

        private static bool ResultTypesEqual(IReference @new, IReference old)
        {
            // Both references must be valid and of equal type for previous results to carry over.
            if (!Equals(@new.Type, old.Type) || !@new.IsValid || !old.IsValid)
                return false;

            return true;
        }

        #endregion
    }
}
