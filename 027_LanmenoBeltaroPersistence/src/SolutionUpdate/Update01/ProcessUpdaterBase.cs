/*
 * Rewrites a process folder so its result comes from a terminating "_Return" step. Update first
 * decides whether a "_Result" variable is needed. If not, a trailing step that sets "$.Result"
 * becomes the return value, or else a default value is used. If so, it puts a "_Result" variable
 * first in the Functions list and adds a return step that reads it, then rewrites "$.Result" and
 * any replaced type ids in the other function files. Property lists come from a lazily read
 * process types file for generated types, or from reflection for compiled ones, with number and
 * object types narrowed to a smaller set.
 */
using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update01
{
	abstract class ProcessUpdaterBase
	{
		readonly ITypeResolver typeResolver;
		/// <summary>
		/// Filled on first access to a generated type's properties; it maps each type id in the
		/// process types file to its property list, and it is empty when the subclass finds no
		/// types file.
		/// </summary>
		readonly Lazy<IDictionary<string, IEnumerable<TypeProperty>>> generatedTypesLookup;

		protected ProcessUpdaterBase(SolutionItemFolder itemContainer, string processId, SolutionItemFolder process, TypeReference processResult, ITypeResolver typeResolver)
		{
			ItemContainer = itemContainer;
			ProcessId = processId;
			Process = process;
			// Both start equal, and only UpdateWithResultVariable can replace ProcessResult, so
			// OriginalProcessResult keeps the constructor value after an update.
			OriginalProcessResult = ProcessResult = processResult;
			this.typeResolver = typeResolver;
			generatedTypesLookup = new Lazy<IDictionary<string, IEnumerable<TypeProperty>>>(ReadGeneratedTypesLookup);
		}

		public SolutionItemFolder ItemContainer { get; }

		public string ProcessId { get; }

		public SolutionItemFolder Process { get; }

		public TypeReference OriginalProcessResult { get; }

		public TypeReference ProcessResult { get; private set; }

		public bool ShouldCreateResultCustomType
		{
			get
			{
				// True only for a result that is not user-selectable, needs a variable, is not a
				// generated type missing from this process's types file, and has no Nullable
				// member at any depth; compiled results pass the third check.
				return !ProcessResult.IsUserSelectableType
					&& DoesRequireResultVariable()
					&& !IsProcessResultDeclaredOnOtherProcess()
					&& !DoesProcessResultContainNullableProperties();

				bool IsProcessResultDeclaredOnOtherProcess()
				{
					if (ProcessResult.TypeKind is not "Generated")
						return false;
					// Without a types file, a generated result cannot be local, so it counts as
					// declared elsewhere.
					if (!TryGetProcessTypesFile(out var processTypesFile))
						return true;
					return !processTypesFile.GetContent().AsArray()
						.Select(t => t["Value"].AsObject())
						.Any(t => t["Id"].GetValue<string>() == ProcessResult.Id);
				}

				bool DoesProcessResultContainNullableProperties()
				{
					// A fresh set for each call lets the recursion stop on types that reference
					// each other.
					return HasNullableProperties(ProcessResult, []);
				}
			}
		}

		public void Update(IReadOnlyDictionary<string, TypeReference> updatedTypesLookup)
		{
			// No variable is needed, so the return step takes its value directly, either from a
			// trailing setter or from a default.
			if (!DoesRequireResultVariable())
			{
				SetLastFunctionToReturnFunction();
				return;
			}

			// For a result that is not selectable, the id must be in the lookup because
			// UpdateWithResultVariable indexes it without a check; otherwise the process is left
			// unchanged.
			if (ProcessResult.IsUserSelectableType || updatedTypesLookup.ContainsKey(ProcessResult.Id))
			{
				UpdateWithResultVariable(updatedTypesLookup);
			}
		}

		protected IEnumerable<TypeProperty> GetTypeProperties(TypeReference type)
		{
			if (type.TypeKind is "Generated")
			{
				// Throws when the id is absent from the types file, which includes every id when
				// no file exists.
				return generatedTypesLookup.Value[type.Id];
			}

			type = MapToBeltaroType(type, typeResolver);
			// Keeps only public instance properties that are readable and have a public setter,
			// and turns each property type into a compiled reference through
			// ToCompiledTypeReference.
			return Type.GetType(type.Id, throwOnError: true).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
				.Where(p => p.CanRead && p.CanWrite && p.SetMethod.IsPublic)
				.Select(p => new TypeProperty(p.Name, ToCompiledTypeReference(p.PropertyType)));
		}

		public abstract void CreateResultCustomType(IDictionary<string, TypeReference> updatedTypesLookup, out string[] itemsAddedToContainer);
		protected abstract bool TryGetProcessTypesFile(out SolutionItemFile processTypesFile);
		protected abstract bool TryUpdateProcessResult(TypeReference resultVariableType, out TypeReference newProcessResult);

		protected static SolutionItemFile CreateCustomType(SolutionItemFolder itemContainer, string customTypeName, IEnumerable<TypeProperty> typeProperties, out string customTypeId)
		{
			// The type and each of its properties get fresh ids; the type id is returned through
			// customTypeId so that callers can point at the new file.
			SolutionItemFile customTypeFile = itemContainer.CreateSolutionItemFile(customTypeName, "type");
			customTypeFile.SetContent(new JsonObject
			{
				["Id"] = customTypeId = IdGenerator.Generate(),
				["Name"] = customTypeName,
				["Properties"] = new JsonArray(typeProperties.Select(p => new JsonObject
				{
					["Id"] = IdGenerator.Generate(),
					["Name"] = p.Name,
					["Type"] = p.Type.ToString()
				}).ToArray())
			});
			return customTypeFile;
		}

		bool DoesRequireResultVariable()
		{
			// A function uses the result when any C# expression or JSON placeholder expression in
			// its properties contains "$.Result".
			var functionsUsingResult = Process.GetFiles().Where(f => f.ItemType == "function" && ContainsResultReference(f));
			if (!functionsUsingResult.Any())
				return false;

			var processPropertiesFile = Process.GetFile(Process.Name, "properties");
			var functionsElement = processPropertiesFile.GetContent()["Functions"].AsArray();
			// An empty Functions list gives false here.
			var lastFunction = GetLastFunction(functionsElement);
			if (lastFunction is null)
				return false;

			var (functionName, functionType) = lastFunction.Value;
			var functionFile = Process.GetFile(functionName, "function");
			// If the last step is not a "$.Result" setter, a variable has to carry the value to
			// the return step.
			if (!IsSetResultFunction(functionType, functionFile))
				return true;
			// With a trailing setter, a variable is needed only when another function also reads
			// "$.Result"; for example, [A, SetResult] where only SetResult mentions it gives
			// false, so the setter is folded into the return step.
			return functionsUsingResult.Any(f => f.Name != functionName);
		}

		void UpdateWithResultVariable(IReadOnlyDictionary<string, TypeReference> updatedTypesLookup)
		{
			void AddResultVariable(JsonArray functionsElement, TypeReference resultVariableType)
			{
				// The variable is inserted at index 0 so it exists before any step that reads it,
				// while the return step is appended last. Int64 is stored as Beltaro:Integer; other
				// compiled ids are used as they are.
				functionsElement.Insert(0, new JsonObject
				{
					["Id"] = IdGenerator.Generate(),
					["Name"] = "_Result",
					["Type"] = resultVariableType.IsList ? "Beltaro:List" : resultVariableType.TypeKind is "Compiled" ? $"Beltaro:{(resultVariableType.Id == "Int64" ? "Integer" : resultVariableType.Id)}" : "Beltaro:CustomType",
					["Path"] = $"_Result.function"
				});
				CreateResultVariable(Process, resultVariableType);
			};

			TypeReference resultVariableType;
			// A user-selectable result keeps its reference; any other result takes its replacement
			// from the lookup, and the subclass may swap ProcessResult as well.
			if (ProcessResult.IsUserSelectableType)
				resultVariableType = ProcessResult;
			else
			{
				resultVariableType = updatedTypesLookup[ProcessResult.Id];
				if (TryUpdateProcessResult(resultVariableType, out var newProcessResult))
					ProcessResult = newProcessResult;
			}

			var processPropertiesFile = Process.GetFile(Process.Name, "properties");
			var processPropertiesObject = processPropertiesFile.GetContent();
			var functionsElement = processPropertiesObject["Functions"].AsArray();
			AddResultVariable(functionsElement, resultVariableType);
			// The return step evaluates the expression "_Result" as a C# expression, typed with
			// the variable's type.
			AddReturnFunction(
				functionsElement,
				new JsonObject
				{
					["Expression"] = "_Result",
					["CompiledExpression"] = "={0}",
					["Type"] = resultVariableType.ToString()
				},
				hasValueType: true,
				valueType: "Beltaro.CSharpExpression");
			// The properties file is saved before the function files are rewritten; "_Return" is
			// skipped because it was just written with the new names and types.
			processPropertiesFile.SetContent(processPropertiesObject);
			foreach (var function in Process.GetFiles().Where(f => f.ItemType == "function" && f.Name != "_Return"))
			{
				ReplaceResultReferences(function);
				ReplaceUpdatedTypes(function, updatedTypesLookup);
			}
		}

		void SetLastFunctionToReturnFunction()
		{
			SolutionItemFile GetFunctionToReplace(JsonArray functionsElement)
			{
				var lastFunction = GetLastFunction(functionsElement);
				if (lastFunction is null)
					return null;
				var (functionName, functionType) = lastFunction.Value;
				var functionFile = Process.GetFile(functionName, "function");
				return IsSetResultFunction(functionType, functionFile) ? functionFile : null;
			}
			void GetValueFromFunctionToReplace(SolutionItemFile functionToReplace, out JsonNode value, out bool hasValueType, out string valueType)
			{
				if (functionToReplace is not null)
				{
					// Deserializing the Source value gives a copy detached from the old file's
					// tree, which can then be placed in the new return function.
					var sourceProperty = functionToReplace.GetContent()["Properties"].AsArray().First(p => p["Id"].GetValue<string>() == "Source").AsObject();
					value = JsonSerializer.Deserialize<JsonNode>(sourceProperty["Value"]);
					hasValueType = sourceProperty.ContainsKey("ValueType");
					// When the source has no ValueType, hasValueType is false and valueType is
					// null, so the return step also omits it.
					valueType = sourceProperty["ValueType"]?.GetValue<string>();
				}
				else if (ProcessResult.IsList)
				{
					// With no setter step, a list result gets the string "[]", a simple compiled
					// type gets its type default, and anything else gets the string "{}".
					value = "[]";
					hasValueType = true;
					valueType = "String";
				}
				else if (ProcessResult.TypeKind is "Compiled" && !ProcessResult.Id.Contains(','))
				{
					value = GetDefaultValueJsonNode(Type.GetType($"System.{ProcessResult.Id}", throwOnError: true));
					hasValueType = false;
					valueType = null;
				}
				else
				{
					value = "{}";
					hasValueType = true;
					valueType = "String";
				}
			}

			var processPropertiesFile = Process.GetFile(Process.Name, "properties");
			var processPropertiesObject = processPropertiesFile.GetContent();
			var functionsElement = processPropertiesObject["Functions"].AsArray();
			var functionToReplace = GetFunctionToReplace(functionsElement);
			if (functionToReplace is not null)
			{
				// The setter is the last element, so removing it before appending keeps the return
				// step at the end; its file is deleted only after the properties file is saved.
				functionsElement.RemoveAt(functionsElement.Count - 1);
			}
			GetValueFromFunctionToReplace(functionToReplace, out var value, out var hasValueType, out var valueType);
			AddReturnFunction(functionsElement, value, hasValueType, valueType);
			processPropertiesFile.SetContent(processPropertiesObject);
			functionToReplace?.Delete();
		}

		void AddReturnFunction(JsonArray functionsElement, JsonNode value, bool hasValueType, string valueType)
		{
			functionsElement.Add(new JsonObject
			{
				["Id"] = IdGenerator.Generate(),
				["Name"] = "_Return",
				["Type"] = "Beltaro:Return",
				["Path"] = "_Return.function"
			});
			// The return function's value is typed with the current ProcessResult, and the step is
			// marked as terminating.
			CreateReturnFunction(Process, ProcessResult, value, hasValueType, valueType);
		}

		IDictionary<string, IEnumerable<TypeProperty>> ReadGeneratedTypesLookup()
		{
			if (!TryGetProcessTypesFile(out var processTypesFile))
				return ImmutableDictionary<string, IEnumerable<TypeProperty>>.Empty;

			// ToDictionary throws on duplicate type ids. The property sequences stay lazy, so they
			// are parsed and mapped again each time they are enumerated.
			return processTypesFile.GetContent().AsArray()
				.Select(t => t["Value"].AsObject())
				.ToDictionary(
					t => t["Id"].GetValue<string>(),
					t => t["Properties"].AsArray().Select(p => new TypeProperty(p["Name"].GetValue<string>(), MapToBeltaroType(TypeReference.Parse(p["Type"].GetValue<string>()), typeResolver))));
		}

		static (string FunctionName, string FunctionType)? GetLastFunction(JsonArray functionsElement)
		{
			var lastFunction = functionsElement.LastOrDefault();
			// Yields null for an empty list; otherwise it yields the name and type of the last
			// entry.
			return lastFunction is null ? null : (lastFunction["Name"].GetValue<string>(), lastFunction["Type"].GetValue<string>());
		}

		static bool IsSetResultFunction(string functionType, SolutionItemFile function)
		{
			if (functionType != "Beltaro:SetValue")
				return false;
			// The check reads the "Target" property, which must be a C# expression that is exactly
			// "$.Result"; First throws when there is no such property.
			var sourceProperty = function.GetContent()["Properties"].AsArray().First(p => p["Id"].GetValue<string>() == "Target");
			if (sourceProperty["ValueType"]?.GetValue<string>() != "Beltaro.CSharpExpression")
				return false;
			return sourceProperty["Value"].AsObject()["Expression"].GetValue<string>() == "$.Result";
		}

		static bool ContainsResultReference(SolutionItemFile function)
		{
			var functionContent = function.GetContent();
			foreach (var property in functionContent["Properties"].AsArray())
			{
				// Properties without a ValueType, or with any other kind, cannot hold a result
				// reference and are ignored.
				switch (property["ValueType"]?.GetValue<string>())
				{
					case "Beltaro.CSharpExpression":
						if (property["Value"].AsObject()["Expression"].GetValue<string>().Contains("$.Result"))
							return true;
						break;
					case "Beltaro.JsonExpression":
						foreach (var placeholder in property["Value"].AsObject()["ExpressionPlaceholders"].AsArray())
						{
							if (placeholder["expression"].AsObject()["Expression"].GetValue<string>().Contains("$.Result"))
								return true;
						}
						break;
				}
			}
			return false;
		}

		static void CreateResultVariable(SolutionItemFolder process, TypeReference resultVariableType)
		{
			var resultVariable = process.CreateSolutionItemFile("_Result", "function");
			if (resultVariableType.IsList)
			{
				// The design-time Type property describes the element type, and the ValueType is
				// chosen by whether that element is itself a list, a compiled type or a custom
				// type.
				var valueFunctionType = resultVariableType.GetEnumerableContentType() switch
				{
					{ IsList: true } => "Lanmeno.Beltaro.SolutionDependencies.Types.ListTypeReference, Lanmeno.Beltaro.SolutionDependencies.Types",
					{ TypeKind: "Compiled" } => "Lanmeno.Beltaro.SolutionDependencies.Types.CompiledTypeReference, Lanmeno.Beltaro.SolutionDependencies.Types",
					_ => "Beltaro.ValidCustomTypeReference"
				};
				resultVariable.SetContent(new JsonObject
				{
					["Properties"] = new JsonArray(
					[
						new JsonObject
						{
							["Id"] = "Type",
							["Type"] = "Compiled:Beltaro.ITypeReference",
							["ValueUsage"] = "DesignTime",
							["Value"] = resultVariableType.GetEnumerableContentType().ToString(),
							["ValueType"] = valueFunctionType
						},
						new JsonObject
						{
							["Id"] = "Value",
							["Type"] = resultVariableType.ToString(),
							["ValueUsage"] = "RuntimeRead",
							["Value"] = "[]",
							["ValueType"] = "String"
						}
					]),
					["Result"] = resultVariableType.ToString()
				});
			}
			else if (resultVariableType.TypeKind is "Compiled")
			{
				// The id is resolved as a System type name, for example "Int64" resolves to
				// System.Int64; any other id throws.
				var compiledType = Type.GetType($"System.{resultVariableType.Id}", throwOnError: true);
				resultVariable.SetContent(new JsonObject
				{
					["Properties"] = new JsonArray(
					[
						new JsonObject
						{
							["Id"] = "Value",
							["Type"] = resultVariableType.ToString(),
							["ValueUsage"] = "RuntimeRead",
							["Value"] = GetDefaultValueJsonNode(compiledType)
						}
					]),
					["Result"] = resultVariableType.ToString()
				});
			}
			else
			{
				resultVariable.SetContent(new JsonObject
				{
					["Properties"] = new JsonArray(
					[
						new JsonObject
						{
							["Id"] = "Type",
							["Type"] = "Compiled:Beltaro.ITypeReference",
							["ValueUsage"] = "DesignTime",
							["Value"] = resultVariableType.ToString(),
							["ValueType"] = "Beltaro.ValidCustomTypeReference"
						},
						new JsonObject
						{
							["Id"] = "Value",
							["Type"] = resultVariableType.ToString(),
							["ValueUsage"] = "RuntimeRead",
							["Value"] = "{}",
							["ValueType"] = "String"
						}
					]),
					["Result"] = resultVariableType.ToString()
				});
			}
		}

		static void CreateReturnFunction(SolutionItemFolder process, TypeReference processResultType, JsonNode value, bool hasValueType, string valueType)
		{
			var returnFunction = process.CreateSolutionItemFile("_Return", "function");
			var valueProperty = new JsonObject
			{
				["Id"] = "Value",
				["Type"] = processResultType.ToString(),
				["ValueUsage"] = "RuntimeRead",
				["Value"] = value
			};
			// ValueType is added only when asked for, so compiled defaults are stored as plain
			// values.
			if (hasValueType)
				valueProperty.Add("ValueType", valueType);

			returnFunction.SetContent(new JsonObject
			{
				["Properties"] = new JsonArray(
				[
					valueProperty
				]),
				["RuntimeCharacteristics"] = new JsonObject
				{
					["IsTerminating"] = true
				}
			});
		}

		static void ReplaceResultReferences(SolutionItemFile function)
		{
			var content = function.GetContent();
			foreach (var property in content["Properties"].AsArray())
			{
				switch (property["ValueType"]?.GetValue<string>())
				{
					case "Beltaro.CSharpExpression":
						var expressionObject = property["Value"].AsObject();
						var expression = expressionObject["Expression"].GetValue<string>();
						// Plain substring replacement of every occurrence; the stored ErrorMessage
						// is removed because it described the old expression text.
						expressionObject["Expression"] = JsonValue.Create(expression.Replace("$.Result", "_Result"));
						expressionObject.Remove("ErrorMessage");
						break;
					case "Beltaro.JsonExpression":
						foreach (var placeholder in property["Value"].AsObject()["ExpressionPlaceholders"].AsArray())
						{
							var expressionPlaceholder = placeholder["expression"].AsObject();
							var expressionPlaceholderValue = expressionPlaceholder["Expression"].GetValue<string>();
							expressionPlaceholder["Expression"] = JsonValue.Create(expressionPlaceholderValue.Replace("$.Result", "_Result"));
							expressionPlaceholder.Remove("ErrorMessage");
						}
						break;
				}
			}
			function.SetContent(content);
		}

		static void ReplaceUpdatedTypes(SolutionItemFile function, IReadOnlyDictionary<string, TypeReference> updatedTypesLookup)
		{
			JsonNode ReplaceCustomType(JsonNode jsonTypeProperty)
			{
				// A reference to id X at list depth 2, with X mapped to Y in the lookup, becomes Y
				// at depth 2; an id missing from the lookup keeps the original node.
				var typeReferenceProperty = TypeReference.Parse(jsonTypeProperty.GetValue<string>());
				return !updatedTypesLookup.TryGetValue(typeReferenceProperty.Id, out var typeReference)
					? jsonTypeProperty
					: typeReference.WithListDepth(typeReferenceProperty.ListDepth).ToString();
			};

			var functionContent = function.GetContent();
			foreach (var property in functionContent["Properties"].AsArray())
			{
				property["Type"] = ReplaceCustomType(property["Type"]);
				switch (property["ValueType"]?.GetValue<string>())
				{
					case "Beltaro.CSharpExpression":
						var expressionObject = property["Value"].AsObject();
						if (expressionObject["Type"] is not null)
							expressionObject["Type"] = ReplaceCustomType(expressionObject["Type"]);
						break;
					case "Beltaro.JsonExpression":
						foreach (var placeholder in property["Value"].AsObject()["ExpressionPlaceholders"].AsArray())
						{
							var expression = placeholder["expression"].AsObject();
							if (expression["Type"] is not null)
								expression["Type"] = ReplaceCustomType(expression["Type"]);
						}
						break;
				}
			}
			function.SetContent(functionContent);
		}

		static JsonNode GetDefaultValueJsonNode(Type type)
		{
			// Covers bool, byte, long, decimal, double, DateTime and string; any other type, such
			// as Int32 before mapping, throws.
			return
				type == typeof(bool) ? false :
				type == typeof(byte) ? (byte)0 :
				type == typeof(long) ? 0L :
				type == typeof(decimal) ? decimal.Zero :
				type == typeof(double) ? 0d :
				type == typeof(DateTime) ? default(DateTime) :
				type == typeof(string) ? string.Empty :
				throw new Exception("Unhandled type: " + type);
		}

		static TypeReference MapToBeltaroType(TypeReference typeReference, ITypeResolver typeResolver)
		{
			// A short System name is mapped directly; for example "Int32" becomes a new "Int64"
			// reference at the same depth, while "String" returns the same reference.
			if (typeReference.TypeKind is "Compiled")
			{
				if (!typeReference.Id.Contains(','))
				{
					var type = Type.GetType("System." + typeReference.Id, throwOnError: true);
					var mappedType = MapToBeltaroType(type);
					return ReferenceEquals(mappedType, type) ? typeReference : new TypeReference("Compiled", mappedType.Name, typeReference.ListDepth);
				}

				var fullType = Type.GetType(typeReference.Id, throwOnError: false);
				if (fullType is null)
				{
					// If the resolver gives no name, the original id is tried again and throws if
					// it still cannot be resolved.
					typeResolver.TryGetResolvedTypeName(typeReference.Id, out var resolvedTypeName);
					fullType = Type.GetType(resolvedTypeName ?? typeReference.Id, throwOnError: true);
				}

				// For example, List<int[]> unwraps to int with listDepth 2; int maps to Int64, so
				// the result has id "Int64" and depth equal to the input depth plus 2.
				var elementType = GetElementType(fullType, out var listDepth);
				if (ReferenceEquals(elementType, fullType))
					return new TypeReference("Compiled", fullType.AssemblyQualifiedName, typeReference.ListDepth);
				var mappedElementType = MapToBeltaroType(elementType);
				return new TypeReference("Compiled", GetIdForTypeReference(mappedElementType), typeReference.ListDepth + listDepth);
			}
			return typeReference;
		}

		static Type MapToBeltaroType(Type type)
		{
			// Int16 and Int32 widen to Int64, Single becomes Double, and Object becomes String;
			// every other type is returned unchanged.
			return type == typeof(short) || type == typeof(int) ? typeof(long)
				: type == typeof(float) ? typeof(double)
				: type == typeof(object) ? typeof(string)
				: type;
		}

		static Type GetElementType(Type type, out int listDepth)
		{
			listDepth = 0;
			var targetType = type;
			while (true)
			{
				// Arrays and List<T> each unwrap one level and add one to the depth; any other
				// generic type stops the loop.
				if (targetType.IsArray)
					targetType = targetType.GetElementType();
				else if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(List<>))
					targetType = targetType.GetGenericArguments()[0];
				else
					break;
				listDepth++;
			}
			return targetType;
		}

		static string GetIdForTypeReference(Type type)
		{
			// Types with members keep their assembly-qualified name; the others use their mapped
			// short name, for example Int32 gives "Int64".
			return HasProperties(type) ? type.AssemblyQualifiedName : MapToBeltaroType(type).Name;
		}

		static bool HasProperties(Type type)
		{
			bool IsClass(Type candidate)
			{
				return candidate.IsClass && candidate != typeof(string) && candidate != typeof(object);
			}
			bool IsStruct(Type candidate)
			{
				return candidate.IsValueType && !candidate.IsPrimitive;
			}
			// Decimal and DateTime are value types that are not primitive, so they count as having
			// properties here.
			return IsClass(type) || IsStruct(type);
		}

		bool HasNullableProperties(TypeReference typeReference, HashSet<TypeReference> processedTypes)
		{
			// The type is marked before recursing, so a type met again along a cycle adds nothing.
			if (processedTypes.Contains(typeReference))
				return false;
			processedTypes.Add(typeReference);
			if (typeReference.IsUserSelectableType)
				return false;
			// Matches compiled ids that start with "System.Nullable`1".
			if (typeReference.TypeKind is "Compiled" && typeReference.Id.StartsWith(typeof(Nullable<>).FullName))
				return true;
			return GetTypeProperties(typeReference).Any(p => HasNullableProperties(p.Type, processedTypes));
		}

		internal static TypeReference ToCompiledTypeReference(Type type)
		{
			var elementType = GetElementType(type, out var listDepth);
			// For example, string[] gives id "String" with list depth 1, because string is
			// excluded from the classes that keep their assembly-qualified name.
			return new TypeReference("Compiled", GetIdForTypeReference(elementType), listDepth);
		}
	}
}
