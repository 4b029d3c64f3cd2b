using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions
{
    /// <summary>
    /// A system function offered in expressions on values of <see cref="ValidType"/>. Value is the
    /// text the editor inserts after the base value; functions that the base type does not have
    /// are rewritten into real calls before the expression is compiled.
    /// </summary>
    public abstract class FunctionBase
    {
        /// <summary>
        /// One instance of every system function in this assembly, made on first use.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<FunctionBase>> allSystemFunctions = new Lazy<IReadOnlyList<FunctionBase>>(() =>
            typeof(FunctionBase).Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(FunctionBase)) && !type.IsAbstract)
                .Select(type => (FunctionBase)Activator.CreateInstance(type))
                .ToList());

        /// <summary>
        /// Gets the type of base value the function is offered on. An open generic type, such as
        /// List&lt;&gt;, stands for every type made from it.
        /// </summary>
        public abstract Type ValidType { get; }

        /// <summary>
        /// Gets the text inserted after the base value, for example ".Trim()".
        /// </summary>
        public abstract string Value { get; }

        public abstract TypeInfo OutputType { get; }

        public abstract string Description { get; }

        /// <summary>
        /// Gets the method name written in the expression; by default the class name.
        /// </summary>
        public virtual string Method => GetType().Name;

        /// <summary>
        /// Gets the name the function is known by in an expression, which is its method name.
        /// </summary>
        public string Name => Method;

        /// <summary>
        /// Gets a value indicating whether a call of this function must be rewritten before the
        /// expression compiles.
        /// </summary>
        public virtual bool RequireRewriting => false;

        /// <summary>
        /// Gets every system function.
        /// </summary>
        public static IEnumerable<FunctionBase> AllSystemFunctions => allSystemFunctions.Value;

        /// <summary>
        /// Rewrites a call of this function into code that compiles. Functions that need no
        /// rewriting return the call unchanged.
        /// </summary>
        public virtual SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return node;
        }

        /// <summary>
        /// Gets the system functions offered on values of the specified type.
        /// </summary>
        public static IEnumerable<FunctionBase> GetSystemFunctions(Type type)
        {
            return AllSystemFunctions.Where(function => function.ValidType == type ||
                (function.ValidType.IsGenericTypeDefinition && type.IsGenericType && type.GetGenericTypeDefinition() == function.ValidType));
        }

        /// <summary>
        /// Turns "x.Method()" into "T.Parse(x)" for the specified type T, for example
        /// "System.Int32.Parse(x)".
        /// </summary>
        protected static SyntaxNode RewriteToParseMethod(InvocationExpressionSyntax node, Type type)
        {
            return RewriteToStaticCall(node, type.FullName, "Parse");
        }

        /// <summary>
        /// Turns "x.Method()" into "System.Convert.[convertMethod](x)".
        /// </summary>
        protected static SyntaxNode RewriteToConvertMethod(InvocationExpressionSyntax node, string convertMethod)
        {
            return RewriteToStaticCall(node, "System.Convert", convertMethod);
        }

        /// <summary>
        /// The base value of the member access becomes the only argument; any arguments of the
        /// original call are dropped.
        /// </summary>
        private static SyntaxNode RewriteToStaticCall(InvocationExpressionSyntax node, string typeName, string methodName)
        {
            var baseExpression = ((MemberAccessExpressionSyntax)node.Expression).Expression;

            return SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    SyntaxFactory.ParseName(typeName),
                    SyntaxFactory.IdentifierName(methodName)),
                SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(baseExpression))));
        }
    }
}
