using Lanmeno.Beltaro.Common.SDK.System.Functions;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace Lanmeno.Beltaro.Common.Tests
{
    public class FunctionBaseTests
    {
        [Fact]
        public void StringToInt32IsRewrittenIntoAParseCall()
        {
            // As the expression rewriter does: find the function by the base value's type and the
            // called name, then rewrite the call.
            var call = (InvocationExpressionSyntax)SyntaxFactory.ParseExpression("quantity.ToInt32()");
            var function = FunctionBase.GetSystemFunctions(typeof(string)).Single(f => f.Name == "ToInt32" && f.RequireRewriting);

            var rewritten = function.Rewrite(call);

            Assert.Equal("System.Int32.Parse(quantity)", rewritten.ToFullString());
            Assert.Equal(typeof(int), function.OutputType.Type);
        }
    }
}
