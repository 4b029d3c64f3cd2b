using System;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.Expressions
{
    /// <summary>
    /// The outcome of working out the type of an expression's result: the type when it could be
    /// worked out, the reason when it could not, or neither while it has not been worked out yet.
    /// </summary>
    [Serializable]
    public class ResultType
    {
        private ResultType(ResultStatus status, ITypeReference type, string message)
        {
            Status = status;
            Type = type;
            Message = message;
        }

        /// <summary>
        /// Whether the type has been worked out, and if so whether that succeeded.
        /// </summary>
        public ResultStatus Status { get; }

        /// <summary>
        /// The type of the result, when the status is <see cref="ResultStatus.Success"/>.
        /// </summary>
        public ITypeReference Type { get; }

        /// <summary>
        /// Why the type could not be worked out, when the status is <see cref="ResultStatus.Failure"/>.
        /// </summary>
        public string Message { get; }

        public static ResultType CreateSuccess(ITypeReference type)
        {
            return new ResultType(ResultStatus.Success, type, null);
        }

        public static ResultType CreateFailure(string message)
        {
            return new ResultType(ResultStatus.Failure, null, message);
        }

        public static ResultType CreateNotCalculated()
        {
            return new ResultType(ResultStatus.NotCalculated, null, null);
        }
    }
}
