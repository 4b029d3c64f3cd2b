/*
 * Runs one test case through the solution test host with its fixture's set-ups and tear-downs
 * around it, and collects the outcome and failures in a TestResult. Run raises Started. It then
 * either copies a failed one-time set-up's failure, or runs the set-ups, the test only if they
 * succeeded, and the tear-downs regardless. Finally it records the duration and raises Completed.
 * Set-ups and tear-downs run in order and stop at the first failure, and every step reads the same
 * combined set-up results dictionary.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain
{
    public class TestCase : Function
    {
        /// <summary>
        /// Supplied by the owning fixture and run before the test in enumeration order.
        /// </summary>
        private readonly IEnumerable<SetUp> setUps;

        private readonly IEnumerable<TearDown> tearDowns;

        private readonly TestFixture parentFixture;

        internal TestCase(TestFixture parentFixture, Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction, IEnumerable<SetUp> setups, IEnumerable<TearDown> tearDowns) : base(solution, solutionTestHost, solutionHostFunction)
        {
            this.parentFixture = parentFixture;
            this.setUps = setups;
            this.tearDowns = tearDowns;
        }

        /// <summary>
        /// Occurs when the test runner closes this test case (when no more test cases are being executed).
        /// </summary>
        public event CompletedHandler Completed;

        /// <summary>
        /// Occurs when the test runner opens this test case (when the test is about to be executed).
        /// </summary>
        public event StartedHandler Started;

        /// <summary>
        /// Gets the parent fixture of this test case.
        /// </summary>
        public override TestFixture ParentFolder => this.parentFixture;

        /// <summary>
        /// oneTimeSetupResult must not be null; its Succeeded value decides whether anything is
        /// executed at all.
        /// </summary>
        internal TestResult Run(Dictionary<string, string> combinedSetUpResults, FixtureFunctionsResult oneTimeSetupResult)
        {
            this.Started?.Invoke(this);

            var runTestStartTime = DateTime.Now;
            var testResult = new TestResult(this.QualifiedPath);
            
            // If the one time setup failed, the test case fails with the same Failure (subsequent tests in the same fixture will be skipped for same reason because One Time SetUp failures cross process boundaries).
            if (!oneTimeSetupResult.Succeeded)
            {
                testResult.Outcome = TestOutcome.Failed;
                testResult.Failures.Add(oneTimeSetupResult.Failure);
            }
            else
            {
                // A set-up failure marks the test failed and skips the test body, but the
                // tear-downs below still run.
                var setupsResult = this.RunSetups(combinedSetUpResults, testResult);
                if (setupsResult.Succeeded)
                {
                    this.RunTest(combinedSetUpResults, testResult);
                }

                // Tear-downs run even after a failed set-up or test. A tear-down failure turns an
                // earlier Passed into Failed, so one result can hold both a set-up or test failure
                // and a tear-down failure.
                this.RunTearDowns(combinedSetUpResults, testResult);
            }

            testResult.RunTestDuration = DateTime.Now.Subtract(runTestStartTime);

            this.Completed?.Invoke(this, testResult);

            return testResult;
        }

        private FixtureFunctionsResult RunSetups(Dictionary<string, string> combinedSetUpResults, TestResult testResult)
        {
            var setupsResult = this.RunFixtureFunctions(combinedSetUpResults, this.setUps);

            if (!setupsResult.Succeeded)
            {
                testResult.Outcome = TestOutcome.Failed;
                testResult.Failures.Add(setupsResult.Failure);
            }

            return setupsResult;
        }

        private void RunTest(Dictionary<string, string> combinedSetUpResults, TestResult testResult)
        {
            // Each input parameter is looked up in combinedSetUpResults by name; a missing name is
            // passed as null.
            var parameters = this.GetParameters(combinedSetUpResults);
            var processOutcome = this.Run(parameters, out var failureCallStackProcessIds);

            // Only the failure info is kept; the first out value is discarded.
            if (processOutcome.DidSucceed(out _, out var failureInfo))
            {
                testResult.Outcome = TestOutcome.Passed;
            }
            else
            {
                testResult.Outcome = TestOutcome.Failed;
                var failure = new Failure(this.QualifiedPath, failureInfo, FailureType.Test, failureCallStackProcessIds);
                testResult.Failures.Add(failure);
            }
        }

        private void RunTearDowns(Dictionary<string, string> combinedSetUpResults, TestResult testResult)
        {
            var tearDownResult = this.RunFixtureFunctions(combinedSetUpResults, this.tearDowns);

            if (!tearDownResult.Succeeded)
            {
                testResult.Outcome = TestOutcome.Failed;
                testResult.Failures.Add(tearDownResult.Failure);
            }
        }

        /// <summary>
        /// Runs fixture functions in order and stops at the first one that reports failure.
        /// </summary>
        private FixtureFunctionsResult RunFixtureFunctions(Dictionary<string, string> combinedSetUpResults, IEnumerable<FixtureFunction> fixtureFunctions)
        {
            Failure firstFixtureFailure = null;
            
            foreach (var fixtureFunction in fixtureFunctions)
            {
                // Each call overwrites the out variable. After the loop it holds the failure from
                // the call that stopped the loop, or the last call's value when all succeeded;
                // with no functions it stays null.
                var succeeded = fixtureFunction.Run(combinedSetUpResults, out firstFixtureFailure);

                if (!succeeded)
                {
                    break;
                }
            }

            var testResult = new FixtureFunctionsResult(this.QualifiedPath, firstFixtureFailure);
            
            return testResult;
        }

        /// <summary>
        /// Handler for Completed, which receives the finished result with its duration and
        /// failures.
        /// </summary>
        public delegate void CompletedHandler(TestCase testCase, TestResult result);

        public delegate void StartedHandler(TestCase testCase);
    }
}
