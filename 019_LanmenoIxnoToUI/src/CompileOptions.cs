/*
 * Pairs one compile target with the delegate that compiles it, for either a process or a service.
 * The two static factories pick which private constructor runs, and each constructor fills only
 * its own target and delegate, so the other pair stays null. Callers check IsService to know which
 * pair is set: only the service constructor sets it to true.
 */
using System;
using System.Windows;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Api.Ribbon;
using Lanmeno.IxnoTo.UI.Windows.ProgressWindow;
using Lanmeno.IxnoTo.UI.Windows.RunProcess;
using Lanmeno.IxnoTo.UI.Windows.RunProcess.Windows;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.Beltaro.Sdk.UI.Host.Windows;
using UIColor = Lanmeno.IxnoTo.Api.Helpers.UIColor;

namespace Lanmeno.IxnoTo.UI
{
    internal class CompileOptions
    {
        public static CompileOptions CreateForProcess(ProcessBase processToCompile, Func<ProcessBase, string, string> compileProcess)
        {
            return new CompileOptions(processToCompile, compileProcess);
        }

        public static CompileOptions CreateForService(Service serviceToCompile, Func<Service, string, string> compileService)
        {
            return new CompileOptions(serviceToCompile, compileService);
        }

        /// <summary>
        /// The service path is the only place IsService becomes true; the process constructor
        /// leaves it at its default of false.
        /// </summary>
        private CompileOptions(Service serviceToCompile, Func<Service, string, string> compileService)
        {
            CompileService = compileService;
            ServiceToCompile = serviceToCompile;
            IsService = true;
        }

        private CompileOptions(ProcessBase processToCompile, Func<ProcessBase, string, string> compileProcess)
        {
            CompileProcess = compileProcess;
            ProcessToCompile = processToCompile;
        }

        public Func<ProcessBase, string, string> CompileProcess { get; }

        public Func<Service, string, string> CompileService { get; }

        public ProcessBase ProcessToCompile { get; }

        public Service ServiceToCompile { get; }

        public bool IsService { get; }
    }
}
