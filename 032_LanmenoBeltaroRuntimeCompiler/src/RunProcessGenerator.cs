using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom;

using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Runtime.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Common.SDK.Logging;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Code DOM builder for Run Process function
    /// </summary>
    internal class RunProcessGenerator : FunctionBaseGenerator
    {
        /// <summary>
        /// Name of the ExecutionContext parameter added last to every generated Run Process method;
        /// the generated code passes it on as the second argument to the target process's Execute.
        /// </summary>
        internal static string parentExecutionContextName = "parentExecutionContext_";

        /// <summary>
        /// Name of the local variable that GetFunctionContextDeclaration declares in the generated
        /// method; every log statement built here calls Log on this name, so the two must stay in
        /// step.
        /// </summary>
        private static string loggerName = "logger_";

        private CodeDomProcess currentProcess;
        private CodeDomProcess processToRun;

        /// <summary>
        /// Parameter declaration for the generated method
        /// </summary>
        private class RunProcessParameterDeclaration : CodeParameterDeclarationWrapper
        {
            /// <summary>
            /// Type reference for the declared type
            /// </summary>
            public ITypeReference TypeReference { get; set; }
        }

        /// <summary>
        /// Constructor that prepares the Code DOM builder
        /// </summary>
        /// <param name="functionData">Function data</param>
        /// <param name="typeResolver">Type resolver instance</param>
        /// <param name="process">The process containing the Run Process function</param>
        internal RunProcessGenerator(Function functionData, TypeResolver typeResolver, CodeDomProcess process)
            : base(functionData, typeResolver, process.BeltaroProcess.Name)
        {
            {
                // Must be set before the lookups below, which walk from this process up through
                // its project to the solution.
                this.currentProcess = process;
                // The component instance is only used to read the process reference out of the
                // function data; if the component type does not implement IRunProcessFunction, fd
                // is null and the next line throws.
                var fd = Activator.CreateInstance(functionData.GetComponentType()) as IRunProcessFunction;
                // Process Ids are stored as strings and compared as Guids below, so any Id that is
                // not a valid Guid string makes Guid.Parse throw during the search.
                var processId = fd.GetProcessReference(FunctionData.GetFunctionData()).Id;

                // Get the process being run and the project in which it lives
                var project = (from p in currentProcess.Parent.Parent.Projects
                               where p.Value.Processes.Any(pr => Guid.Parse(pr.Value.BeltaroProcess.Id) == processId)
                               select p).First().Value;
                // First throws if no project in the solution holds a process with this Id, so a
                // reference to a deleted process fails here at generation time rather than in the
                // generated code.
                this.processToRun = (from pr in project.Processes
                                     where Guid.Parse(pr.Value.BeltaroProcess.Id) == processId
                                     select pr).First().Value;
            }

            // Runs last because BuildMethod needs both currentProcess and processToRun.
            BuildMethod();
        }

        /// <summary>
        /// Build the method that encapsulates the run process function
        /// </summary>
        private void BuildMethod()
        {
            // Parameter order matters: the input parameters come first, sorted by name, and the
            // parent execution context comes last. Callers of the generated method must pass
            // arguments in this order.
            Method = new CodeMemberMethod();
            Method.Name = FunctionData.MethodName();

            // Add the process input parameters
            Method.Parameters.AddRange(GetProcessInputParameters());

            // Add the parent execution context parameter
            Method.Parameters.Add(new CodeParameterDeclarationWrapper
            {
                Type = new CodeTypeReference(typeof(ExecutionContext)),
                Name = parentExecutionContextName
            });

            // Different code generation for same/different projects
            if (this.currentProcess.Parent.BeltaroProject.Id == this.processToRun.Parent.BeltaroProject.Id)
            {
                // Here the target process type is compiled into the same assembly, so it can be
                // created and called with static types.
                BuildMethodForSameProject();
            }
            else
            {
                // Here the target process lives in another assembly, so it is loaded by name and
                // called through dynamic.
                BuildMethodForDifferentProject();
            }

            // Added after the body so that it wraps every statement built above.
            AddBeltaroExceptionRethrow();
        }

        /// <summary>
        /// Builds the method for the Run Process function when the target process lives in the same project
        /// </summary>
        private void BuildMethodForSameProject()
        {
            // Create a variable containing the function context
            Method.Statements.Add(CodeDomHelpers.GetFunctionContextDeclaration(loggerName, FunctionData.Id));

            // Log that we are running the specified process
            Method.Statements.Add(GetLogProcessNameStatement());

            // Create an object to use as the process input parameters
            var inputReference = processToRun.BeltaroProcess.Input.ToTypeReference();
            // Creates a typed instance of the target process's input type; each input parameter is
            // then copied onto a field of the same name.
            Method.Statements.Add(new CodeVariableDeclarationStatement(
                "var",
                "input",
                new CodeObjectCreateExpression(this.TypeResolver.GetTypeName(inputReference))));

            // Set the properties of the process input parameters
            foreach (var runProcessParameterDeclaration in this.Method.Parameters.OfType<RunProcessParameterDeclaration>())
            {
                // Log the parameter's value
                Method.Statements.Add(GetLogParameterValueStatement(runProcessParameterDeclaration.Name));

                // This works only because each parameter name matches the input member name; both
                // come from CreateValidIdentifier on the property name.
                Method.Statements.Add(new CodeAssignStatement(
                    new CodeFieldReferenceExpression(
                        new CodeVariableReferenceExpression("input"),
                        runProcessParameterDeclaration.Name),
                    new CodeVariableReferenceExpression(runProcessParameterDeclaration.Name)));
            }

            // Create a new instance of the process in the target project
            Method.Statements.Add(new CodeVariableDeclarationStatement(
                "var",
                "process",
                new CodeObjectCreateExpression(this.processToRun.ProcessTypeName, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "context_"))));

            // Invoke the process
            var invokeExpression = new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression("process"), "Execute", new CodeVariableReferenceExpression("input"), new CodeVariableReferenceExpression(parentExecutionContextName));

            // If the process has output, return it
            if (processToRun.HasOutput)
            {
                // With output, the call result is returned and the return type is set to the
                // target's output type; without it the method keeps the CodeMemberMethod default
                // return type.
                Method.Statements.Add(new CodeMethodReturnStatement(invokeExpression));
                Method.ReturnType = new CodeTypeReference(this.processToRun.OutputTypeName);
            }
            else
            {
                // The Execute call becomes a bare statement, so any value it returns is discarded.
                Method.Statements.Add(invokeExpression);
            }
        }

        /// <summary>
        /// Builds the method for the Run Process function when the target process lives in a different project
        /// </summary>
        private void BuildMethodForDifferentProject()
        {
            // A generated local name; it is used both in declarations and inside the lambda
            // snippet text built later, so it has to stay a valid identifier.
            var remoteInputName = "remoteInput";

            // The return type comes from the function's declared output rather than from the
            // remote process, because the remote types are not known at compile time; ConvertTo
            // bridges the two at the end.
            Method.ReturnType = new CodeTypeReference(this.TypeResolver.GetTypeName(FunctionData.Output));

            // Create the input for the process in the other project
            var inputVar = new CodeVariableDeclarationStatement(
                "dynamic",
                remoteInputName,
                new CodeMethodInvokeExpression(
                    new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression(typeof(Activator)),
                        "CreateInstance",
                        new CodePrimitiveExpression(this.processToRun.Parent.BeltaroProject.Name), new CodePrimitiveExpression(this.processToRun.InputTypeName)),
                        "Unwrap"));

            // The input has to be declared before the property assignments added below, which
            // refer to it by name.
            Method.Statements.Add(inputVar);

            // Create a variable containing the function context
            Method.Statements.Add(CodeDomHelpers.GetFunctionContextDeclaration(loggerName, FunctionData.Id));

            // Log that we are running the specified process
            Method.Statements.Add(GetLogProcessNameStatement());

            // Set the process input parameters
            AddPropertyAssignmentForDifferentProject(remoteInputName);

            // Activator.CreateInstance needs the constructor arguments as object[]; with dynamic
            // arguments, an untyped null cannot be bound to that overload, so the array is always
            // built with the field context_ as its single element.
            var executionContext = new CodeArrayCreateExpression(  // Dynamic parameters need in object[] (if null, throws exception saying "cannot determine object[] type")
                typeof(object),
                new CodeVariableReferenceExpression("context_"));

            // Create the process in the other project
            var processVar = new CodeVariableDeclarationStatement(
                "dynamic",
                "remoteProcess",
                new CodeMethodInvokeExpression(
                    new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression(typeof(Activator)),
                        "CreateInstance",
                        new CodePrimitiveExpression(this.processToRun.Parent.BeltaroProject.Name),
                        new CodePrimitiveExpression(this.processToRun.ProcessTypeName),
                        new CodePrimitiveExpression(false),
                        new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(BindingFlags)), "Default"),
                        new CodePrimitiveExpression(null), executionContext, new CodePrimitiveExpression(null), new CodePrimitiveExpression(null)),
                        "Unwrap"));

            // The remote process is constructed only after its input has been filled in, and it is
            // given the same context_ as the local case.
            Method.Statements.Add(processVar);

            // Execute the process in the other project
            var invokeVar = new CodeVariableDeclarationStatement(
                "dynamic",
                "remoteOutput",
                new CodeMethodInvokeExpression(
                    new CodeVariableReferenceExpression(processVar.Name), "Execute", new CodeVariableReferenceExpression(inputVar.Name), new CodeVariableReferenceExpression(parentExecutionContextName)));

            // The result is held as dynamic, because its type lives in the other assembly and
            // cannot be named here.
            Method.Statements.Add(invokeVar);

            // Return the output of the invoked process
            Method.Statements.Add(new CodeMethodReturnStatement(
                new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(
                        new CodeTypeReferenceExpression(typeof (Converter)),
                        "ConvertTo",
                        new CodeTypeReference(this.TypeResolver.GetTypeName(FunctionData.Output))),
                            new CodeVariableReferenceExpression("remoteOutput"))));
        }

        /// <summary>
        /// Copies each input parameter onto the remote input, logging each value first. Generated
        /// types and lists cannot be assigned directly across assemblies, so they go through
        /// Assignment.Assign.
        /// </summary>
        private void AddPropertyAssignmentForDifferentProject(string remoteInputName)
        {
            // Set the properties of the process input parameters
            foreach (var runProcessParameterDeclaration in Method.Parameters.OfType<RunProcessParameterDeclaration>())
            {
                // Log the parameter's value
                Method.Statements.Add(GetLogParameterValueStatement(runProcessParameterDeclaration.Name));

                // If generated type or list
                if (runProcessParameterDeclaration.TypeReference.IsGenerated || runProcessParameterDeclaration.TypeReference.IsList)
                {
                    // The hash code suffix keeps these helper locals distinct from the parameter
                    // name and from each other when several parameters are expanded in one method.
                    var infoString = $"{runProcessParameterDeclaration.Name}_PropertyInfo_{runProcessParameterDeclaration.GetHashCode()}";

                    // Get the PropertyInfo of that property in the remote task
                    var propertyInfo = new CodeVariableDeclarationStatement(
                        typeof(PropertyInfo),
                        infoString,
                        new CodeMethodInvokeExpression(
                            new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(remoteInputName), "GetType"), "GetProperty", new CodePrimitiveExpression(runProcessParameterDeclaration.Name))
                        );

                    // GetProperty returns null when the remote input has no property by this name,
                    // and the PropertyType read that follows would then fail in the generated
                    // code.
                    Method.Statements.Add(propertyInfo);

                    // Same suffix scheme as the PropertyInfo local.
                    var typeString = $"{runProcessParameterDeclaration.Name}_PropertyType_{runProcessParameterDeclaration.GetHashCode()}";

                    // Get the type of that property in the remote task
                    var propertyType = new CodeVariableDeclarationStatement(
                        typeof(Type),
                        typeString,
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(infoString), "PropertyType")
                        );

                    // Holds the remote property's own type, which is what the target instance
                    // below is created from.
                    Method.Statements.Add(propertyType);

                    // Same suffix scheme as the other helper locals.
                    var instanceString = $"{runProcessParameterDeclaration.Name}_Instance_{runProcessParameterDeclaration.GetHashCode()}";

                    // Create an instance of that type
                    var actualObject = new CodeVariableDeclarationStatement(
                        "var",
                        instanceString,
                        new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(typeof(Activator)), "CreateInstance", new CodeVariableReferenceExpression(typeString))
                            );

                    // The instance of the remote type is created with its parameterless
                    // constructor and handed to Assign as the target to fill.
                    Method.Statements.Add(actualObject);

                    // Assign the property in the remote task to this value
                    var fieldAssignmentStatement = new CodeMethodInvokeExpression(
                        new CodeMethodReferenceExpression(new CodeTypeReferenceExpression("Lanmeno.Beltaro.Runtime.SDK.Assignment"), "Assign", new CodeTypeReference("dynamic")),
                        new CodeVariableReferenceExpression(instanceString),
                        new CodeSnippetExpression($"val => {remoteInputName}.{runProcessParameterDeclaration.Name} =  val"),
                        new CodeVariableReferenceExpression(runProcessParameterDeclaration.Name)
                        );

                    // Passes the remote instance, a setter lambda written as snippet text, and the
                    // local value to Assignment.Assign.
                    Method.Statements.Add(fieldAssignmentStatement);
                }
                else
                {
                    // Simple values are assigned straight onto the dynamic input, and the member
                    // is resolved at run time by name.
                    Method.Statements.Add(new CodeAssignStatement(
                        new CodeFieldReferenceExpression(
                            new CodeVariableReferenceExpression(remoteInputName),
                            runProcessParameterDeclaration.Name),
                        new CodeSnippetExpression(runProcessParameterDeclaration.Name)));
                }
            }
        }

        /// <summary>
        /// Build the process input parameters, with the same name and type as in the target process
        /// </summary>
        /// <returns>The input parameters</returns>
        private RunProcessParameterDeclaration[] GetProcessInputParameters()
        {
            // Ignored properties get no parameter. Sorting by the sanitized name gives a fixed
            // parameter order, and callers rely on that order.
            return FunctionData.Data.Properties
                .Where(x => x.ValueUsage != DataValueUsage.Ignore)
                .Select(prop => new RunProcessParameterDeclaration
                {
                    Name = CodeDomHelpers.Instance.CreateValidIdentifier(prop.Name),
                    Type = new CodeTypeReference(this.TypeResolver.GetTypeName(prop.TypeReference)),
                    PropertyName = prop.Name,
                    PropertyTypeName = this.TypeResolver.GetTypeName(prop.TypeReference),
                    PropertyValue = prop.Value,
                    TypeReference = prop.TypeReference,
                })
                .OrderBy(x => x.Name)
                .ToArray();
        }

        /// <summary>
        /// Builds a statement that logs the selected process qualified path
        /// </summary>
        private CodeMethodInvokeExpression GetLogProcessNameStatement()
        {
            // The path is taken at build time, so the generated code logs a constant string.
            const string LogPrefix = "Running process ";

            // Needs the logger variable to be declared before this statement runs.
            return GetLogStatement(new CodePrimitiveExpression($"{LogPrefix}{processToRun.BeltaroProcess.QualifiedPath.GetDisplayQualifiedPath(".")}"));
        }

        /// <summary>
        /// Builds a statement that logs a parameter with the specified value
        /// </summary>
        /// <param name="parameterName">The name of the parameter to log</param>
        private static CodeMethodInvokeExpression GetLogParameterValueStatement(string parameterName)
        {
            // Logs the value as it is at run time, using LogExtensions.DisplayValue on the
            // parameter.
            const string LogPrefix = "Parameter ";

            return GetLogStatement(new CodeBinaryOperatorExpression(
                    new CodePrimitiveExpression($"{LogPrefix}{parameterName}: "),
                    CodeBinaryOperatorType.Add,
                    new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression(typeof(LogExtensions)),
                        "DisplayValue",
                        new CodeVariableReferenceExpression(parameterName))));
        }

        /// <summary>
        /// Builds the log method invoke expression
        /// </summary>
        /// <param name="logStringExpression">The string to log</param>
        /// <returns>The invoke expression</returns>
        private static CodeMethodInvokeExpression GetLogStatement(CodeExpression logStringExpression)
        {
            // Refers to loggerName by name only, so the variable has to be declared earlier in the
            // same generated method.
            return new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression(loggerName),
                "Log",
                logStringExpression
                );
        }
    }
}
