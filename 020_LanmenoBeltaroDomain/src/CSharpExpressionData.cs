/*
 * Holds an expression's text, compiled text and result type as a serializable snapshot;
 * CSharpExpression.GetData builds one and PopulateFromData reads it back. The result status is not
 * stored directly. It is shown by which key is present: "Type" for success, "ErrorMessage" for
 * failure, neither for not calculated. The deserialization constructor checks those keys in that
 * order to rebuild the status.
 */
using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Domain.Expressions;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The serializable representation of a <see cref="CSharpExpression"/>
    /// </summary>
    [Serializable]
    public class CSharpExpressionData : ISerializable
    {
        /// <summary>
        /// Creates a new <see cref="CSharpExpressionData"/> object
        /// </summary>
        public CSharpExpressionData(string expression, string compiledExpression, ResultType resultType)
        {
            Expression = expression;
            CompiledExpression = compiledExpression;
            ResultType = resultType;
        }

        /// <summary>
        /// The expression
        /// </summary>
        public string Expression { get; }

        /// <summary>
        /// The compiled expression
        /// </summary>
        public string CompiledExpression { get; }

        /// <summary>
        /// The computed result type
        /// </summary>
        public ResultType ResultType { get; }

        /// <summary>
        /// Constructor for deserialization
        /// </summary>
        /// <param name="info">Specifies where the serialized values are stored</param>
        /// <param name="context">The streaming context for this object</param>
        protected CSharpExpressionData(SerializationInfo info, StreamingContext context)
        {
            Expression = info.GetString("Expression");
            CompiledExpression = info.GetString("CompiledExpression");
            // A stored type is checked before a stored message, so data holding both comes back as
            // a success.
            if (info.TryGetValue("Type", out ITypeReference expressionTypeReference))
            {
                ResultType = ResultType.CreateSuccess(expressionTypeReference);
            }
            else if (info.TryGetValue("ErrorMessage", out string errorMessage))
            {
                ResultType = ResultType.CreateFailure(errorMessage);
            }
            else
            {
                // With neither key present, the result comes back as not calculated, which makes
                // CSharpExpression.PopulateFromExtendedData start a refresh.
                ResultType = ResultType.CreateNotCalculated();
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Expression", Expression);
            info.AddValue("CompiledExpression", CompiledExpression);
            // Any status other than success or failure adds no key, and the constructor's last
            // branch reads that as not calculated.
            switch (ResultType.Status)
            {
                case ResultStatus.Success:
                    info.AddValue("Type", ResultType.Type);
                    break;
                case ResultStatus.Failure:
                    info.AddValue("ErrorMessage", ResultType.Message);
                    break;
            }
        }

    }
}
