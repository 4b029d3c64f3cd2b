/*
 * Builds, with System.CodeDom, a public static class for one service, for compilation by other
 * code. The generated class keeps one lazily created service instance behind a lock. It also
 * offers a factory for a plugin service context and a dispatcher that routes a raised service
 * event by name to a private per-event method. Each per-event method logs and runs that event's
 * compiled process. The constructor emits every member in one pass; the shared generated
 * `instance` field and the assemblies reported by the plugin builder tie the pieces together.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.Runtime.Compiler.Helpers;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Holds the generated class in ServiceClass. The class is complete once the constructor
    /// returns, so callers only read ServiceClass, ServiceTypeName and ReferencedAssemblies
    /// afterwards.
    /// </summary>
    internal class CodeDomService
    {
        /// <summary>
        /// These names appear inside the generated source. The lock snippet in
        /// CreateGetServiceStatements writes "lockObj" as literal text, so renaming lockFieldName
        /// also needs that snippet changed.
        /// </summary>
        const string instanceFieldName = "instance";
        const string lockFieldName = "lockObj";
        const string serviceVariableName = "service";
        const string contextVariableName = "context";
        const string settingValuesParameterName = "settingValues";
        const string createServiceMethodName = "CreateService";
        const string eventHandlerMethodName = "RaiseServiceEventHandler";
        const string eventHandlerArgsName = "args";

        Service service;
        CodeDomProject codeDomProject;
        string nameSpace;
        CodeDomVariableDictionary variables;
        /// <summary>
        /// Starts empty and is replaced by the out argument of the plugin builder in
        /// AddCreateServiceMethod, so it is only meaningful after construction.
        /// </summary>
        IEnumerable<Assembly> referencedAssemblies = new List<Assembly>();
        
        public CodeDomService(string nameSpace, Service service, CodeDomProject codeDomProject, CodeDomVariableDictionary variables)
        {
            this.nameSpace = nameSpace;
            this.service = service;
            this.codeDomProject = codeDomProject;
            this.variables = variables;

            // Order matters: CreateClass must run first because every later step adds to
            // ServiceClass. AddCreateServiceMethod supplies the parameter list that both
            // GetService and CreateServiceContext pass on.
            CreateClass();
            AddFields();
            var createServiceMethodParameters = AddCreateServiceMethod();
            AddGetServiceMethod(createServiceMethodParameters);
            AddCreateServiceContextMethod(service.Id, createServiceMethodParameters);
            AddEventHandler();
            AddServiceEventMethods();
        }

        public CodeTypeDeclaration ServiceClass { get; private set; }

        /// <summary>
        /// Fully qualified name of the generated class; for example, namespace "Gen" and class name
        /// "S1" give "Gen.S1".
        /// </summary>
        public string ServiceTypeName { get { return nameSpace + "." + ServiceClass.Name; } }

        public IEnumerable<Assembly> ReferencedAssemblies { get { return referencedAssemblies; } }

        void CreateClass()
        {
            // The class name is derived from the service's hash key made into a valid identifier,
            // not from its display name.
            ServiceClass = new CodeTypeDeclaration(CodeDomHelpers.Instance.CreateValidIdentifier(service.HashKey()));
            ServiceClass.Attributes = MemberAttributes.Final | MemberAttributes.Static | MemberAttributes.Public;
        }

        void AddFields()
        {
            // Typed as the SDK IService; GetService later assigns a ServiceWrapper to it, and the
            // generated event methods read its Context.
            var serviceField = new CodeMemberField(typeof(Lanmeno.Beltaro.Runtime.SDK.IService), instanceFieldName);
            serviceField.Attributes = MemberAttributes.Static | MemberAttributes.Private;
            ServiceClass.Members.Add(serviceField);
            var serviceLock = new CodeMemberField(typeof(object), lockFieldName);
            serviceLock.Attributes = MemberAttributes.Static | MemberAttributes.Private;
            // Initialised inline so the lock object exists before any generated GetService call
            // can lock on it.
            serviceLock.InitExpression = new CodeObjectCreateExpression(typeof(object));
            ServiceClass.Members.Add(serviceLock);
        }

        IEnumerable<CodeParameterDeclarationWrapper> AddCreateServiceMethod()
        {
            // The body of the factory method comes from the plugin's own CodeDom builder. This
            // call also reports the assemblies that the generated code depends on.
            var createServiceMethod = new Lanmeno.Beltaro.Plugin.Compiler.CodeDomService(
                service.CreateCodeGenerator(),
                service.GetServiceData(),
                codeDomProject.TypeResolver)
                .Build(out referencedAssemblies);
            createServiceMethod.Name = createServiceMethodName;
            createServiceMethod.Attributes = MemberAttributes.Final | MemberAttributes.Static | MemberAttributes.Public;
            ServiceClass.Members.Add(createServiceMethod);
            // Cast is lazy and runs again on each enumeration; any parameter that is not a
            // CodeParameterDeclarationWrapper throws InvalidCastException only when a caller
            // iterates.
            return createServiceMethod.Parameters.Cast<CodeParameterDeclarationWrapper>();
        }

        void AddGetServiceMethod(IEnumerable<CodeParameterDeclarationWrapper> parameters)
        {
            var getServiceMethod = new CodeMemberMethod();
            getServiceMethod.ReturnType = new CodeTypeReference(typeof(Lanmeno.Beltaro.Runtime.SDK.IService));
            getServiceMethod.Name = "GetService";
            getServiceMethod.Attributes = MemberAttributes.Final | MemberAttributes.Static | MemberAttributes.Public;
            // GetService takes the raw SettingValues; when the project has settings, the generated
            // body wraps them in the project's settings class.
            getServiceMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(SettingValues), settingValuesParameterName));
            getServiceMethod.Statements.AddRange(CreateGetServiceStatements(parameters));
            ServiceClass.Members.Add(getServiceMethod);
        }

        /// <summary>
        /// Emits double-checked lazy creation: if instance == null { lock(lockObj){ if instance ==
        /// null { settings; service = CreateService(...); subscribe; instance = wrapper } } }
        /// return instance.
        /// </summary>
        CodeStatement[] CreateGetServiceStatements(IEnumerable<CodeParameterDeclarationWrapper> parameters)
        {
            // Outer null test lets calls after the first skip the lock entirely.
            var lockCondition = new CodeConditionStatement(
                new CodeBinaryOperatorExpression(
                    new CodeVariableReferenceExpression(instanceFieldName),
                    CodeBinaryOperatorType.ValueEquality,
                    new CodeSnippetExpression("null")));
            // Inner test repeats the check under the lock, so two threads that both passed the
            // outer test still create only one service.
            var serviceCondition = new CodeConditionStatement(
                new CodeBinaryOperatorExpression(
                    new CodeVariableReferenceExpression(instanceFieldName),
                    CodeBinaryOperatorType.ValueEquality,
                    new CodeSnippetExpression("null")));
            var serviceVar = new CodeVariableDeclarationStatement("var", serviceVariableName, CreateCallServiceCreateMethodExpression(parameters));
            // The generated service is wrapped together with the service's name and Id, and only
            // this wrapper is stored in the shared field.
            var assignInstance = new CodeAssignStatement(
                    new CodeVariableReferenceExpression(instanceFieldName),
                    new CodeObjectCreateExpression(
                        typeof(ServiceWrapper),
                        new CodeVariableReferenceExpression(serviceVar.Name),
                        new CodePrimitiveExpression(service.Name),
                        new CodePrimitiveExpression(service.Id)));
            // CodeDom has no lock statement, so the block is opened and closed with raw snippets.
            // The inner condition must be added between these two snippets to sit inside the lock.
            lockCondition.TrueStatements.Add(new CodeSnippetStatement("lock(lockObj){"));
            lockCondition.TrueStatements.Add(serviceCondition);
            // The settings variable is declared first inside the inner block so it is in scope for
            // the statements after it; with no project settings it is omitted.
            if (codeDomProject.Settings.Any())
            {
                var settingsVar = new CodeVariableDeclarationStatement(
                    "var", 
                    CodeDomClassHelpers.SettingValuesName,
                    new CodeObjectCreateExpression(
                        GetSettingsClassName(), 
                        new CodeVariableReferenceExpression(settingValuesParameterName)));
                serviceCondition.TrueStatements.Add(settingsVar);
            }
            // Order inside the block: create, attach the event handler, then publish to the field,
            // so the field is not assigned before the subscription is made.
            serviceCondition.TrueStatements.Add(serviceVar);
            serviceCondition.TrueStatements.Add(CreateEventHandlerSubscription());
            serviceCondition.TrueStatements.Add(assignInstance);
            lockCondition.TrueStatements.Add(new CodeSnippetStatement("}"));
            var methodResult = new CodeMethodReturnStatement(
                new CodeVariableReferenceExpression(instanceFieldName));
            // The return sits outside both conditions, so every path returns the stored instance.
            return new CodeStatement[] { lockCondition, methodResult };
        }

        string GetSettingsClassName()
        {
            // Qualifies the settings class with the project's settings namespace so the generated
            // code can name it from its own namespace.
            return codeDomProject.SettingsNamespace + "." + CodeDomClassHelpers.SettingsClassName;
        }

        CodeMethodInvokeExpression CreateCallServiceCreateMethodExpression(IEnumerable<CodeParameterDeclarationWrapper> parameters)
        {
            // A null target object yields an unqualified call, resolved to CreateService within
            // the same generated static class.
            var methodCall = new CodeMethodInvokeExpression
            {
                Method = new CodeMethodReferenceExpression(null, createServiceMethodName),
            };
            // Each factory parameter becomes an argument expression built from the service data in
            // scope, the type resolver and the shared variable dictionary, in the same order as
            // the parameter list.
            var serviceData = service.GetDataInScope();
            var methodParameters = parameters
                .Select(p => ParameterHelper.CreatePassParameterExpression(ParameterHelper.ToCodeDomParameter(p), serviceData, codeDomProject.TypeResolver, variables));
            methodCall.Parameters.AddRange(methodParameters.ToArray());
            return methodCall;
        }

        CodeStatement CreateEventHandlerSubscription()
        {
            // The event name is read by reflection from the plugin IService interface; Single
            // throws InvalidOperationException unless that interface declares exactly one event.
            // The handler is bound to the static RaiseServiceEventHandler of the generated class.
            return new CodeAttachEventStatement(
                        new CodeVariableReferenceExpression(serviceVariableName),
                        typeof(Lanmeno.Beltaro.Plugin.Common.IService).GetEvents().Single().Name,
                        new CodeDelegateCreateExpression(new CodeTypeReference(typeof(ServiceEventHandler)), new CodeTypeReferenceExpression(ServiceClass.Name), eventHandlerMethodName));
        }

        void AddCreateServiceContextMethod(string serviceId, IEnumerable<CodeParameterDeclarationWrapper> parameters)
        {
            var getServiceMethod = new CodeMemberMethod();
            getServiceMethod.ReturnType = new CodeTypeReference(typeof(IServiceContext));
            getServiceMethod.Name = "CreateServiceContext";
            getServiceMethod.Attributes = MemberAttributes.Final | MemberAttributes.Static | MemberAttributes.Public;
            // Same input shape as GetService, so one SettingValues object serves both generated
            // entry points.
            getServiceMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(SettingValues), settingValuesParameterName));
            getServiceMethod.Statements.AddRange(CreateCreateServiceContextStatements(serviceId, parameters));
            ServiceClass.Members.Add(getServiceMethod);            
        }

        CodeStatementCollection CreateCreateServiceContextStatements(string serviceId, IEnumerable<CodeParameterDeclarationWrapper> parameters)
        {
            var statements = new CodeStatementCollection();
            // Here the settings variable is emitted only when there are project settings and at
            // least one parameter; with no parameters the method is just create context and
            // return.
            if (codeDomProject.Settings.Any() && parameters.Any())
            {
                var settingsVar = new CodeVariableDeclarationStatement(
                    "var", 
                    CodeDomClassHelpers.SettingValuesName,
                    new CodeObjectCreateExpression(
                        GetSettingsClassName(), 
                        new CodeVariableReferenceExpression(settingValuesParameterName)));
                statements.Add(settingsVar);
            }
            // The context is keyed by the service Id passed into this builder.
            var contextVar = new CodeVariableDeclarationStatement(
                "var",
                contextVariableName,
                new CodeObjectCreateExpression(
                    typeof(PluginServiceContext),
                    new CodePrimitiveExpression(serviceId)));
            statements.Add(contextVar);
            var serviceData = service.GetDataInScope();
            // Each factory parameter is stored in the context's Parameters under its PropertyName;
            // this uses CreateParameterExpression rather than the pass-parameter form used by
            // GetService.
            foreach (var param in parameters)
            {
                var assignment = new CodeAssignStatement(
                        new CodeIndexerExpression(
                            new CodePropertyReferenceExpression(
                                new CodeVariableReferenceExpression(contextVariableName),
                                "Parameters"),
                            new CodePrimitiveExpression(param.PropertyName)),
                        ParameterHelper.CreateParameterExpression(ParameterHelper.ToCodeDomParameter(param), serviceData, codeDomProject.TypeResolver, variables));
                statements.Add(assignment);
            }
            statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(contextVariableName)));
            return statements;
        }

        /// <summary>
        /// Generates RaiseServiceEventHandler(object sender, ServiceEventArgs args), a chain of
        /// if-blocks on args.Name that each return, followed by a throw for names that match none.
        /// </summary>
        void AddEventHandler()
        {
            var eventHandler = new CodeMemberMethod();
            ServiceClass.Members.Add(eventHandler);
            eventHandler.Attributes = MemberAttributes.Static | MemberAttributes.Private;
            eventHandler.Name = eventHandlerMethodName;
            eventHandler.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "sender"));
            eventHandler.Parameters.Add(new CodeParameterDeclarationExpression(typeof(ServiceEventArgs), eventHandlerArgsName));
            // Uses the same filter as AddServiceEventMethods, so every generated call targets a
            // method that is also generated.
            foreach (var eventData in service.Events.Where(e => codeDomProject.Processes.ContainsKey(e.Id)))
            {
                var selectCondition = new CodeConditionStatement();
                selectCondition.Condition = new CodeBinaryOperatorExpression(
                    new CodeFieldReferenceExpression(new CodeVariableReferenceExpression(eventHandlerArgsName), nameof(ServiceEventArgs.Name)),
                    CodeBinaryOperatorType.ValueEquality,
                    new CodePrimitiveExpression(eventData.Name));
                var methodParameters = new List<CodeExpression>();
                // Each input property contributes one argument, each a cast of args.Data to that
                // property's resolved type; with no Input the call has no arguments.
                if (eventData.Input != null)
                {
                    foreach(var prop in eventData.Input.Properties)
                    {
                        var propertyName = CodeDomHelpers.Instance.CreateValidIdentifier(prop.Name);
                        methodParameters.Add(new CodeCastExpression(
                            codeDomProject.TypeResolver.GetTypeName(prop.TypeReference),
                            new CodeFieldReferenceExpression(
                                new CodeVariableReferenceExpression(eventHandlerArgsName),
                                nameof(ServiceEventArgs.Data))));
                    }
                }
                // Calls the private per-event method by the same name GetEventMethodName gives it,
                // qualified by the generated class name.
                var eventMethodCall = new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(ServiceClass.Name), GetEventMethodName(eventData)),
                    methodParameters.ToArray());
                var tryCatch = new CodeTryCatchFinallyStatement();
                // When the event has output properties, the Data of the method's return value goes
                // into args.Outcome.Result; otherwise the call runs for its effect only. This test
                // must match the one that sets the return type in AddServiceEventMethods.
                if (eventData.Output != null && eventData.Output.Properties.Any())
                {
                    tryCatch.TryStatements.Add(new CodeAssignStatement(
                        new CodeFieldReferenceExpression(
                            new CodeFieldReferenceExpression(
                                new CodeVariableReferenceExpression(eventHandlerArgsName),
                                nameof(ServiceEventArgs.Outcome)),
                            "Result"),
                        new CodeFieldReferenceExpression(eventMethodCall, "Data")));
                }
                else
                {
                    tryCatch.TryStatements.Add(eventMethodCall);
                }
                // Exceptions are not rethrown here; they are stored in args.Outcome.ProcessError
                // for the raiser to inspect.
                var catchClause = new CodeCatchClause("e", new CodeTypeReference(typeof(Exception)));
                tryCatch.CatchClauses.Add(catchClause);
                catchClause.Statements.Add(new CodeAssignStatement(
                    new CodeFieldReferenceExpression(
                        new CodeFieldReferenceExpression(
                            new CodeVariableReferenceExpression(eventHandlerArgsName),
                            nameof(ServiceEventArgs.Outcome)),
                        "ProcessError"),
                    new CodeVariableReferenceExpression("e")));
                selectCondition.TrueStatements.Add(tryCatch);
                // Returning after a match keeps control from reaching the unknown-name throw at
                // the end.
                selectCondition.TrueStatements.Add(new CodeMethodReturnStatement());
                eventHandler.Statements.Add(selectCondition);
            }
            // Source text for a string concatenation; for args.Name "Foo" the generated message
            // reads: Unknown event name [Foo] specified.
            string invalidEventTestStatement = $"\"Unknown event name [\" + {eventHandlerArgsName}.{nameof(ServiceEventArgs.Name)} + \"] specified.\"";
            var throwInvalidEventnameException = new CodeThrowExceptionStatement(new CodeObjectCreateExpression(
                typeof(Exception), 
                new CodeSnippetExpression(invalidEventTestStatement)));
            eventHandler.Statements.Add(throwInvalidEventnameException);
        }

        void AddServiceEventMethods()
        {
            // Only events that have a compiled process get a method, and AddEventHandler emits
            // calls only for those same events.
            foreach (var eventData in service.Events.Where(e => codeDomProject.Processes.ContainsKey(e.Id)))
            {
                // Generates a private static method per event, named by GetEventMethodName and
                // returning the process output type only when output properties exist.
                var eventMethod = new CodeMemberMethod();
                ServiceClass.Members.Add(eventMethod);
                eventMethod.Attributes = MemberAttributes.Static | MemberAttributes.Private;
                eventMethod.Name = GetEventMethodName(eventData);
                if (eventData.Output != null && eventData.Output.Properties.Any())
                {
                    var outputTypeName = codeDomProject.Processes[eventData.Id].OutputTypeName;
                    eventMethod.ReturnType = new CodeTypeReference(outputTypeName);
                }
                // These references are handed to the Info log call, so the logged data is the
                // event method's own parameter values in declaration order.
                var eventMethodParameterReferences = new List<CodeVariableReferenceExpression>();
                if (eventData.Input != null)
                {
                    foreach (var prop in eventData.Input.Properties)
                    {
                        eventMethod.Parameters.Add(new CodeParameterDeclarationExpression(
                            codeDomProject.TypeResolver.GetTypeName(prop.TypeReference),
                            CodeDomHelpers.Instance.CreateValidIdentifier(prop.Name)));
                        // References use the valid identifier of the property name, matching the
                        // parameter declaration above, and CreateProcessCall uses that same name as
                        // the variable to read.
                        eventMethodParameterReferences.Add(new CodeVariableReferenceExpression(CodeDomHelpers.Instance.CreateValidIdentifier(prop.Name)));
                    }
                }
                // Wraps the process run in try/catch/finally: Info log with inputs, then the
                // process; on failure an Error log with the exception and a rethrow; a Debug log
                // always runs last.
                var tryCatch = new CodeTryCatchFinallyStatement();
                eventMethod.Statements.Add(tryCatch);
                tryCatch.TryStatements.Add(CreateLogStatement(ServiceLogType.Info, eventData.Id, eventMethodParameterReferences.ToArray()));
                tryCatch.TryStatements.AddRange(CreateProcessCall(eventData));
                var catchClause = new CodeCatchClause("exception");
                tryCatch.CatchClauses.Add(catchClause);
                catchClause.Statements.Add(CreateLogStatement(ServiceLogType.Error, eventData.Id,
                    new CodeExpression[] { new CodeVariableReferenceExpression(catchClause.LocalName) }));
                // A bare throw rethrows the caught exception, so the handler's catch still
                // receives it and records it in ProcessError.
                catchClause.Statements.Add(new CodeThrowExceptionStatement());
                tryCatch.FinallyStatements.Add(CreateLogStatement(ServiceLogType.Debug, eventData.Id));
            }
        }

        /// <summary>
        /// Emits: declare and create the process input object, copy each parameter into the
        /// same-named property, create the process with the instance context's GetProcessContext(),
        /// then call Execute(input, null).
        /// </summary>
        CodeStatement[] CreateProcessCall(ServiceEvent eventData)
        {
            var processCall = new List<CodeStatement>();
            // With no process for the event Id, only a trace line is written and no statements are
            // returned, so the try body keeps just its Info log.
            if (!codeDomProject.Processes.ContainsKey(eventData.Id))
            {
                Trace.WriteLine(string.Format("CodeDomService.CreateProcessCall: Process [{0}] not found.", eventData.Id));
                return processCall.ToArray();
            }
            // Local names derive from the event name; an identifier X gives locals X_param and
            // X_obj, matching the X_event method name built from the same identifier.
            var eventNamespaceId = CodeDomHelpers.Instance.CreateValidIdentifier(eventData.Name);
            var processInputTypeName = codeDomProject.Processes[eventData.Id].InputTypeName;
            var processTypeName = codeDomProject.Processes[eventData.Id].ProcessTypeName;
            var processParams = new CodeVariableDeclarationStatement(
                processInputTypeName, 
                $"{eventNamespaceId}_param");
            processCall.Add(processParams);
            processParams.InitExpression = new CodeObjectCreateExpression(processInputTypeName);
            if (eventData.Input != null)
            {
                foreach (var prop in eventData.Input.Properties)
                {
                    var propParamRef = new CodeVariableReferenceExpression(CodeDomHelpers.Instance.CreateValidIdentifier(prop.Name));
                    var paramAssign = new CodeAssignStatement(
                        new CodePropertyReferenceExpression(
                            new CodeVariableReferenceExpression(processParams.Name),
                            CodeDomHelpers.Instance.CreateValidIdentifier(prop.Name)),
                        propParamRef);
                    processCall.Add(paramAssign);
                }
            }
            // The process object is built from the shared instance's context, so it depends on
            // GetService having set the instance field.
            var processVar = new CodeVariableDeclarationStatement(processTypeName, $"{eventNamespaceId}_obj");
            processCall.Add(processVar);
            processVar.InitExpression = new CodeObjectCreateExpression(
                processTypeName,
                new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(instanceFieldName), "Context"), "GetProcessContext"));
            var executeMethodCall = new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression(processVar.Name), "Execute",
                new CodeVariableReferenceExpression(processParams.Name), new CodePrimitiveExpression(null));
            // Returns the Execute result only when the event has output properties, matching the
            // return type set in AddServiceEventMethods; otherwise the call is a plain statement.
            processCall.Add(eventData.Output != null && eventData.Output.Properties.Any()
                ? (CodeStatement)new CodeMethodReturnStatement(executeMethodCall)
                : new CodeExpressionStatement(executeMethodCall));
            return processCall.ToArray();
        }

        /// <summary>
        /// Emits instance.Context.Log(ServiceLogType.&lt;kind&gt;, "&lt;id&gt;", data...). Callers
        /// pass the event Id as the second argument, and any extra expressions follow in order.
        /// </summary>
        static CodeExpressionStatement CreateLogStatement(ServiceLogType logType, string eventName, CodeExpression[] data = null)
        {
            var methodParameters = new List<CodeExpression>();
            // The enum type is referenced by its simple name only, as ServiceLogType.Info and the
            // like, not fully qualified.
            methodParameters.Add(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(typeof(ServiceLogType).Name), logType.ToString()));
            methodParameters.Add(new CodePrimitiveExpression(eventName));
            // With data null (the Debug call), the log call has just the kind and the Id.
            if (data != null) methodParameters.AddRange(data);
            return new CodeExpressionStatement(
                new CodeMethodInvokeExpression(
                    new CodePropertyReferenceExpression(
                        new CodeVariableReferenceExpression(instanceFieldName),
                        "Context"),
                    "Log",
                    methodParameters.ToArray()));
                
        }

        /// <summary>
        /// Shared by AddEventHandler and AddServiceEventMethods so the dispatcher's call and the
        /// method declaration always agree on the name.
        /// </summary>
        static string GetEventMethodName(ServiceEvent eventData)
        {
            var eventName = CodeDomHelpers.Instance.CreateValidIdentifier(eventData.Name);
            return $"{eventName}_event";
        }

        /// <summary>
        /// True for CLR primitive types plus string, decimal and DateTime, and false for any other
        /// type.
        /// </summary>
        static bool IsPrimitiveType(Type type)
        {
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }
    }
}
