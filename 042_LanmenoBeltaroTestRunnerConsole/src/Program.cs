/*
 * Parses the command and output format, then starts the solution's test list. It then lists the
 * tests, runs them, or gathers run results from end events, and prints JSON or text. Each outcome
 * becomes an exit code, and any exception prints its message and returns Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.TestRunner.Api.Domain;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.Serialization.Json;
using Lanmeno.Beltaro.TestRunner.Api.Serialization.Text;
using Lanmeno.Beltaro.TestRunner.Console.Events;

namespace Lanmeno.Beltaro.TestRunner.Console
{
	/// <summary>
	/// Runs the tests of a solution folder from the command line, for build servers. The arguments
	/// are positional, their names in any case: &lt;Command&gt; &lt;OutputFormat&gt; &lt;solution folder&gt;
	/// [test path ...]. The exit code is the <see cref="Result"/> flags.
	/// </summary>
	public static class Program
	{
		public static async Task<int> Main(string[] args)
		{
			try
			{
				// Fewer than three arguments throws, so the usage text reaches stderr through the
				// catch below.
				if (args.Length < 3)
					throw new ArgumentException($"Usage: <{string.Join("|", Enum.GetNames<Command>())}> <{string.Join("|", Enum.GetNames<OutputFormat>())}> <solution folder> [test path ...]");
				// Names match in any case, e.g. "runtests" or "RUNTESTS".
				var command = Parse<Command>(args[0]);
				var json = Parse<OutputFormat>(args[1]) == OutputFormat.JSON;
				// Arguments after the solution folder are the test paths; with none this is an
				// empty array.
				var testPaths = args.Skip(3).ToArray();

				using var testList = new TestList(new ApplicationContext("TestRunner", null));
				// Awaited before the switch, so every command sees the started solution.
				await testList.StartSolutionAsync(args[2]);
				switch (command)
				{
					case Command.TestList:
						// A null TestProject prints an empty line instead of throwing.
						System.Console.WriteLine(json ? testList.ToJson(true) : string.Join(Environment.NewLine, testList.TestProject?.GetAllTestPathsAtThisLevelAndBelow() ?? []));
						// Zero test cases gives NoTestsFound even though the listing itself
						// worked.
						return (int)(testList.TotalTestCaseCount == 0 ? Result.NoTestsFound : Result.Success);
					case Command.RunTests:
						var testListResult = testList.RunTests(testPaths);
						System.Console.WriteLine(json ? testListResult.ToJson() : testListResult.ToText());
						return (int)GetResult(testListResult);
					default:
						// Any other command gathers the end events' results through this handler,
						// which is disposed after printing.
						using (var eventHandler = new RunTestsEventHandler(testList, testPaths))
						{
							var result = eventHandler.RunTestEventsResult;
							System.Console.WriteLine(json ? ToJson(result) : result.TestListResult.ToText());
							return (int)GetResult(result.TestListResult);
						}
				}
			}
			catch (Exception ex)
			{
				System.Console.Error.WriteLine(ex.Message);
				return (int)Result.Error;
			}
		}

		private static T Parse<T>(string value) where T : struct, Enum
		{
			// Only enum names match, so a number such as "0" is rejected, though Enum.Parse alone
			// would accept it.
			var name = Enum.GetNames<T>().FirstOrDefault(name => name.Equals(value, StringComparison.OrdinalIgnoreCase));
			return name != null ? Enum.Parse<T>(name) : throw new ArgumentException($"Unknown {typeof(T).Name} \"{value}\": use one of {string.Join(", ", Enum.GetNames<T>())}.");
		}

		/// <summary>
		/// ORs two checks: 0 failed of 0 total gives Success | NoTestsFound, and 2 failed of 5
		/// gives TestFailures | Success.
		/// </summary>
		private static Result GetResult(TestListResult testListResult) =>
			(testListResult.FailedTestCaseCount > 0 ? Result.TestFailures : Result.Success) |
			(testListResult.TotalTestCaseCount == 0 ? Result.NoTestsFound : Result.Success);

		/// <summary>
		/// Written as the test list result is, with the folder results' kinds named.
		/// </summary>
		private static string ToJson(RunTestEventsResult result) => JsonConvert.SerializeObject(result, new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			SerializationBinder = new KnownTypesBinder(new List<Type> { typeof(FolderResult), typeof(TestFixtureResult), typeof(TestProjectResult) }),
			Formatting = Formatting.Indented
		});
	}
}
