using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider
{
    /// <summary>
    /// Factory helpers shared by the designer, reference and update stages. Each stage gets its own
    /// overload set with the same behaviour, so plugin code can build event and service function
    /// descriptions from whichever context it holds. Overloads that accept a Type turn it into a
    /// compiled type reference through the context's TypeReferenceFactory, then delegate to the
    /// ITypeReference overload for the same context type.
    /// </summary>
    public static class ContextExtensions
    {
        #region Events

        /// <summary>
        /// Creates a <see cref="IEventData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="name">The event name</param>
        /// <param name="parameters">The event parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IUpdateContext context, string id, string name, IEnumerable<IEventParameterData> parameters, Type result)
        {
            // The unqualified call binds to the IUpdateContext overload that takes an
            // ITypeReference, because resultReference is already a type reference. Changing the
            // variable's type would route the call elsewhere.
            var resultReference = context.TypeReferenceFactory.CreateCompiled(result);
            return CreateEventData(context, id, name, parameters, resultReference);
        }

        /// <summary>
        /// Creates a <see cref="IEventData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="name">The event name</param>
        /// <param name="parameters">The event parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IReferenceContext context, string id, string name, IEnumerable<IEventParameterData> parameters, Type result)
        {
            var resultReference = context.TypeReferenceFactory.CreateCompiled(result);
            return CreateEventData(context, id, name, parameters, resultReference);
        }

        /// <summary>
        /// Creates a <see cref="IEventData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="name">The event name</param>
        /// <param name="parameters">The event parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IDesignerContext context, string id, string name, IEnumerable<IEventParameterData> parameters, Type result)
        {
            var resultReference = context.TypeReferenceFactory.CreateCompiled(result);
            return CreateEventData(context, id, name, parameters, resultReference);
        }

        /// <summary>
        /// Creates a <see cref="IEventData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="name">The event name</param>
        /// <param name="parameters">The event parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IDesignerContext _, string id, string name, IEnumerable<IEventParameterData> parameters, ITypeReference result)
        {
            // The context is not used when building the data. It only selects which stage's
            // overload set the call belongs to.
            return new EventData(id, name, parameters, result);
        }

        /// <summary>
        /// Creates a <see cref="IEventData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="name">The event name</param>
        /// <param name="parameters">The event parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IReferenceContext _, string id, string name, IEnumerable<IEventParameterData> parameters, ITypeReference result)
        {
            return new EventData(id, name, parameters, result);
        }

        /// <summary>
        /// Creates a <see cref="IEventData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="name">The event name</param>
        /// <param name="parameters">The event parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IUpdateContext _, string id, string name, IEnumerable<IEventParameterData> parameters, ITypeReference result)
        {
            return new EventData(id, name, parameters, result);
        }

        /// <summary>
        /// Creates and <see cref="IEventData"/> instance from a designer event.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="designerEvent"></param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IDesignerContext context, DesignerEvent designerEvent)
        {
            // Select is deferred, so each designer parameter is converted to event parameter data
            // whenever the resulting sequence is enumerated, not at this call. Event parameters
            // carry only a name and a type reference; a designer parameter has no separate id
            // here.
            return context.CreateEventData(designerEvent.Id, designerEvent.Name, designerEvent.Parameters.Select(p => context.CreateEventParameterData(p.Name, p.TypeReference)), designerEvent.Result);
        }

        /// <summary>
        /// Creates and <see cref="IEventData"/> instance from a designer event.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="designerEvent"></param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IReferenceContext context, DesignerEvent designerEvent)
        {
            // This mirrors the designer-context version. Conversion of the parameters is likewise
            // deferred until the sequence is enumerated.
            return context.CreateEventData(designerEvent.Id, designerEvent.Name, designerEvent.Parameters.Select(p => context.CreateEventParameterData(p.Name, p.TypeReference)), designerEvent.Result);
        }

        /// <summary>
        /// Creates and <see cref="IEventData"/> instance from a designer event.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="designerEvent"></param>
        /// <returns></returns>
        public static IEventData CreateEventData(this IUpdateContext context, DesignerEvent designerEvent)
        {
            // This mirrors the designer-context version. Conversion of the parameters is likewise
            // deferred until the sequence is enumerated.
            return context.CreateEventData(designerEvent.Id, designerEvent.Name, designerEvent.Parameters.Select(p => context.CreateEventParameterData(p.Name, p.TypeReference)), designerEvent.Result);
        }

        /// <summary>
        /// Creates an <see cref="IEventParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IEventParameterData CreateEventParameterData(this IUpdateContext context, string name, Type type)
        {
            // The Type is resolved to a compiled type reference before delegating. The name is
            // passed through unchanged.
            var typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return context.CreateEventParameterData(name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IEventParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IEventParameterData CreateEventParameterData(this IReferenceContext context, string name, Type type)
        {
            var typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return context.CreateEventParameterData(name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IEventParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IEventParameterData CreateEventParameterData(this IDesignerContext context, string name, Type type)
        {
            var typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return context.CreateEventParameterData(name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IEventParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IEventParameterData CreateEventParameterData(this IDesignerContext _, string name, ITypeReference typeReference)
        {
            return new EventParameterData(name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IEventParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IEventParameterData CreateEventParameterData(this IReferenceContext _, string name, ITypeReference typeReference)
        {
            return new EventParameterData(name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IEventParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IEventParameterData CreateEventParameterData(this IUpdateContext _, string name, ITypeReference typeReference)
        {
            return new EventParameterData(name, typeReference);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext _, IEventData data)
        {
            // The event is built directly from existing event data, with no id or name generation.
            return new DesignerEvent(data);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="name">The event name</param>
        /// <param name="result">The result type reference</param>
        /// <param name="parameters">The event parameters</param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext _, string id, string name, ITypeReference result, params DesignerEventParameter[] parameters)
        {
            // A null result is passed through as-is by the overloads that take no result type, so
            // the event may have no result type.
            var designerEvent = new DesignerEvent(id, name, result);

            // Parameters are appended in the order given. Duplicate names are not checked here. An
            // empty params array leaves the event with no parameters.
            foreach (var parameter in parameters)
            {
                designerEvent.Parameters.Add(parameter);
            }

            return designerEvent;
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="name">The event name</param>
        /// <param name="parameters">The event parameters</param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext context, string id, string name, params DesignerEventParameter[] parameters)
        {
            // The cast is needed because a bare null would match both the Type and the
            // ITypeReference overloads and fail to compile as ambiguous.
            return context.CreateEvent(id, name, (ITypeReference?) null, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="parameters">The event parameters</param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext context, string id, params DesignerEventParameter[] parameters)
        {
            // When only an id is given, the id is also used as the display name:
            // CreateEvent("Start") gives id "Start" and name "Start".
            return context.CreateEvent(id, id, (ITypeReference?) null, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="parameters">The event parameters</param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext context, params DesignerEventParameter[] parameters)
        {
            // Each call draws a fresh id from the shared generator, so two events created this way
            // get different ids. The name is the id with a leading underscore: an id "abc" yields
            // the name "_abc". Overloads that take an explicit id use it unprefixed as the name
            // instead.
            var id = PluginIdGenerator.Instance.Generate();
            return context.CreateEvent(id, "_" + id, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="result">The result type</param>
        /// <param name="parameters">The event parameters</param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext context, string id, Type result, params DesignerEventParameter[] parameters)
        {
            // With an explicit id and a result Type, the id doubles as the name, without the
            // underscore prefix used for generated ids.
            var resultType = context.TypeReferenceFactory.CreateCompiled(result);
            return context.CreateEvent(id, id, resultType, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The event id</param>
        /// <param name="result">The result type reference</param>
        /// <param name="parameters">The event parameters</param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext context, string id, ITypeReference result, params DesignerEventParameter[] parameters)
        {
            return context.CreateEvent(id, id, result, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result">The result type</param>
        /// <param name="parameters">The event parameters</param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext context, Type result, params DesignerEventParameter[] parameters)
        {
            // The id is generated before the result type is resolved, and the name is derived from
            // it with a leading underscore.
            var id = PluginIdGenerator.Instance.Generate();
            var resultType = context.TypeReferenceFactory.CreateCompiled(result);
            return context.CreateEvent(id, "_" + id, resultType, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEvent"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result">The result type</param>
        /// <param name="parameters">The event parameters</param>
        /// <returns></returns>
        public static DesignerEvent CreateEvent(this IDesignerContext context, ITypeReference result, params DesignerEventParameter[] parameters)
        {
            // This follows the same generated-id rule as the parameterless overload: the name is
            // "_" + id.
            var id = PluginIdGenerator.Instance.Generate();
            return context.CreateEvent(id, "_" + id, result, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEventParameter"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static DesignerEventParameter CreateEventParameter(this IDesignerContext _, string name, ITypeReference typeReference)
        {
            return new DesignerEventParameter(name, typeReference);
        }

        /// <summary>
        /// Creates a <see cref="DesignerEventParameter"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static DesignerEventParameter CreateEventParameter(this IDesignerContext context, string name, Type type)
        {
            // The Type is resolved to a compiled type reference in the designer context before the
            // parameter is created.
            var typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return new DesignerEventParameter(name, typeReference);
        }

        #endregion

        #region Service functions

        /// <summary>
        /// Creates a <see cref="IServiceFunctionData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="parameters">The service function parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IUpdateContext context, string id, string name, IEnumerable<IServiceFunctionParameterData> parameters, Type result)
        {
            // The unqualified call binds to the IUpdateContext overload taking an ITypeReference,
            // which builds the data.
            var resultReference = context.TypeReferenceFactory.CreateCompiled(result);
            return CreateServiceFunctionData(context, id, name, parameters, resultReference);
        }

        /// <summary>
        /// Creates a <see cref="IServiceFunctionData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="parameters">The service function parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IReferenceContext context, string id, string name, IEnumerable<IServiceFunctionParameterData> parameters, Type result)
        {
            var resultReference = context.TypeReferenceFactory.CreateCompiled(result);
            return CreateServiceFunctionData(context, id, name, parameters, resultReference);
        }

        /// <summary>
        /// Creates a <see cref="IServiceFunctionData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="parameters">The service function parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IDesignerContext context, string id, string name, IEnumerable<IServiceFunctionParameterData> parameters, Type result)
        {
            var resultReference = context.TypeReferenceFactory.CreateCompiled(result);
            return CreateServiceFunctionData(context, id, name, parameters, resultReference);
        }

        /// <summary>
        /// Creates a <see cref="IServiceFunctionData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="parameters">The service function parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IDesignerContext _, string id, string name, IEnumerable<IServiceFunctionParameterData> parameters, ITypeReference result)
        {
            // The context is not used when building the data. It only selects the stage's overload
            // set.
            return new ServiceFunctionData(id, name, parameters, result);
        }

        /// <summary>
        /// Creates a <see cref="IServiceFunctionData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="parameters">The service function parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IReferenceContext _, string id, string name, IEnumerable<IServiceFunctionParameterData> parameters, ITypeReference result)
        {
            return new ServiceFunctionData(id, name, parameters, result);
        }

        /// <summary>
        /// Creates a <see cref="IServiceFunctionData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="parameters">The service function parameters</param>
        /// <param name="result">The result type.</param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IUpdateContext _, string id, string name, IEnumerable<IServiceFunctionParameterData> parameters, ITypeReference result)
        {
            return new ServiceFunctionData(id, name, parameters, result);
        }

        /// <summary>
        /// Creates and <see cref="IServiceFunctionData"/> instance from a designer service function.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="designerServiceFunction"></param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IDesignerContext context, DesignerServiceFunction designerServiceFunction)
        {
            // Unlike event parameters, service function parameters keep both an id and a name, and
            // both are copied across. Select is deferred, so conversion runs when the sequence is
            // enumerated.
            return context.CreateServiceFunctionData(designerServiceFunction.Id, designerServiceFunction.Name, designerServiceFunction.Parameters.Select(p => context.CreateServiceFunctionParameterData(p.Id, p.Name, p.TypeReference)), designerServiceFunction.Result);
        }

        /// <summary>
        /// Creates and <see cref="IServiceFunctionData"/> instance from a designer service function.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="designerServiceFunction"></param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IReferenceContext context, DesignerServiceFunction designerServiceFunction)
        {
            // This mirrors the designer-context version, copying both the parameter id and name.
            return context.CreateServiceFunctionData(designerServiceFunction.Id, designerServiceFunction.Name, designerServiceFunction.Parameters.Select(p => context.CreateServiceFunctionParameterData(p.Id, p.Name, p.TypeReference)), designerServiceFunction.Result);
        }

        /// <summary>
        /// Creates and <see cref="IServiceFunctionData"/> instance from a designer service function.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="designerServiceFunction"></param>
        /// <returns></returns>
        public static IServiceFunctionData CreateServiceFunctionData(this IUpdateContext context, DesignerServiceFunction designerServiceFunction)
        {
            // This mirrors the designer-context version, copying both the parameter id and name.
            return context.CreateServiceFunctionData(designerServiceFunction.Id, designerServiceFunction.Name, designerServiceFunction.Parameters.Select(p => context.CreateServiceFunctionParameterData(p.Id, p.Name, p.TypeReference)), designerServiceFunction.Result);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IUpdateContext context, string name, Type type)
        {
            // Without an explicit id, the parameter name is reused as its id: ("count",
            // typeof(int)) gives id "count" and name "count".
            return context.CreateServiceFunctionParameterData(name, name, type);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IReferenceContext context, string name, Type type)
        {
            return context.CreateServiceFunctionParameterData(name, name, type);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IDesignerContext context, string name, Type type)
        {
            return context.CreateServiceFunctionParameterData(name, name, type);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The parameter id</param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IUpdateContext context, string id, string name, Type type)
        {
            // The Type is resolved to a compiled type reference, while the id and name are kept as
            // given.
            var typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return context.CreateServiceFunctionParameterData(id, name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The parameter id</param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IReferenceContext context, string id, string name, Type type)
        {
            var typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return context.CreateServiceFunctionParameterData(id, name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The parameter id</param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IDesignerContext context, string id, string name, Type type)
        {
            var typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return context.CreateServiceFunctionParameterData(id, name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IDesignerContext context, string name, ITypeReference typeReference)
        {
            // The name is reused as the id, matching the Type-based overloads.
            return context.CreateServiceFunctionParameterData(name, name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IReferenceContext context, string name, ITypeReference typeReference)
        {
            return context.CreateServiceFunctionParameterData(name, name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IUpdateContext context, string name, ITypeReference typeReference)
        {
            return context.CreateServiceFunctionParameterData(name, name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The parameter id</param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IDesignerContext _, string id, string name, ITypeReference typeReference)
        {
            return new ServiceFunctionParameterData(id, name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The parameter id</param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IReferenceContext _, string id, string name, ITypeReference typeReference)
        {
            return new ServiceFunctionParameterData(id, name, typeReference);
        }

        /// <summary>
        /// Creates an <see cref="IServiceFunctionParameterData"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The parameter id</param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static IServiceFunctionParameterData CreateServiceFunctionParameterData(this IUpdateContext _, string id, string name, ITypeReference typeReference)
        {
            return new ServiceFunctionParameterData(id, name, typeReference);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext _, IServiceFunctionData data)
        {
            // The service function is built directly from existing data, with no id or name
            // generation.
            return new DesignerServiceFunction(data);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="result">The result type</param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext context, string id, string name, Type result, params DesignerServiceFunctionParameter[] parameters)
        {
            var resultType = context.TypeReferenceFactory.CreateCompiled(result);
            return context.CreateServiceFunction(id, name, resultType, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="result">The result type reference</param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext _, string id, string name, ITypeReference result, params DesignerServiceFunctionParameter[] parameters)
        {
            // The result may be null when reached through the overloads that take no result type.
            var serviceFunction = new DesignerServiceFunction(id, name, result);

            // Parameters are appended in the given order. Duplicates are not checked, and an empty
            // array leaves the list empty.
            foreach(var parameter in parameters)
            {
                serviceFunction.Parameters.Add(parameter);
            }

            return serviceFunction;
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="name">The service function name</param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext context, string id, string name, params DesignerServiceFunctionParameter[] parameters)
        {
            // The cast is needed because a bare null would be ambiguous between the Type and
            // ITypeReference overloads.
            return context.CreateServiceFunction(id, name, (ITypeReference?) null, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext context, string id, params DesignerServiceFunctionParameter[] parameters)
        {
            // The id doubles as the display name when no name is given.
            return context.CreateServiceFunction(id, id, (ITypeReference?) null, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext context, params DesignerServiceFunctionParameter[] parameters)
        {
            // A fresh id is generated per call, and the name is that id with a leading underscore,
            // for example "_abc" for id "abc".
            var id = PluginIdGenerator.Instance.Generate();
            return context.CreateServiceFunction(id, "_" + id, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="result">The result type</param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext context, string id, Type result, params DesignerServiceFunctionParameter[] parameters)
        {
            // With an explicit id, the id is also the name, without the underscore prefix.
            var resultType = context.TypeReferenceFactory.CreateCompiled(result);
            return context.CreateServiceFunction(id, id, resultType, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The service function id</param>
        /// <param name="result">The result type reference</param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext context, string id, ITypeReference result, params DesignerServiceFunctionParameter[] parameters)
        {
            return context.CreateServiceFunction(id, id, result, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result">The result type</param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext context, Type result, params DesignerServiceFunctionParameter[] parameters)
        {
            // The id is generated first, and the name is derived from it as "_" + id.
            var id = PluginIdGenerator.Instance.Generate();
            var resultType = context.TypeReferenceFactory.CreateCompiled(result);
            return context.CreateServiceFunction(id, "_" + id, resultType, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunction"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result">The result type</param>
        /// <param name="parameters">The service function parameters</param>
        /// <returns></returns>
        public static DesignerServiceFunction CreateServiceFunction(this IDesignerContext context, ITypeReference result, params DesignerServiceFunctionParameter[] parameters)
        {
            // This uses the same generated-id rule: the name is the id prefixed with an
            // underscore.
            var id = PluginIdGenerator.Instance.Generate();
            return context.CreateServiceFunction(id, "_" + id, result, parameters);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunctionParameter"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static DesignerServiceFunctionParameter CreateServiceFunctionParameter(this IDesignerContext context, Type type)
        {
            // A generated parameter id differs on each call, and the parameter name is "_" + id.
            // Compare the named overloads, where the name itself becomes the id.
            var id = PluginIdGenerator.Instance.Generate();
            return context.CreateServiceFunctionParameter(id, "_" + id, type);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunctionParameter"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static DesignerServiceFunctionParameter CreateServiceFunctionParameter(this IDesignerContext context, ITypeReference typeReference)
        {
            // This uses the same rule as the Type overload: a fresh id, with the name "_" + id.
            var id = PluginIdGenerator.Instance.Generate();
            return context.CreateServiceFunctionParameter(id, "_" + id, typeReference);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunctionParameter"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static DesignerServiceFunctionParameter CreateServiceFunctionParameter(this IDesignerContext context, string name, Type type)
        {
            // The given name is used as both the id and the name, without any prefix.
            return context.CreateServiceFunctionParameter(name, name, type);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunctionParameter"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static DesignerServiceFunctionParameter CreateServiceFunctionParameter(this IDesignerContext context, string name, ITypeReference typeReference)
        {
            return context.CreateServiceFunctionParameter(name, name, typeReference);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunctionParameter"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The parameter id</param>
        /// <param name="name">The parameter name</param>
        /// <param name="type">The parameter type</param>
        /// <returns></returns>
        public static DesignerServiceFunctionParameter CreateServiceFunctionParameter(this IDesignerContext context, string id, string name, Type type)
        {
            // The Type is resolved to a compiled type reference before the designer parameter is
            // created.
            var typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return context.CreateServiceFunctionParameter(id, name, typeReference);
        }

        /// <summary>
        /// Creates a <see cref="DesignerServiceFunctionParameter"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id">The parameter id</param>
        /// <param name="name">The parameter name</param>
        /// <param name="typeReference">The parameter type reference</param>
        /// <returns></returns>
        public static DesignerServiceFunctionParameter CreateServiceFunctionParameter(this IDesignerContext _, string id, string name, ITypeReference typeReference)
        {
            return new DesignerServiceFunctionParameter(id, name, typeReference);
        }

        #endregion
    }
}
