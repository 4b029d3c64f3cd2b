/*
 * Builds the root compile model for a domain solution and names the output assembly after it. It
 * owns the shared TypeResolver, the function resolver, the custom type definitions, the settings,
 * the reference assemblies and the project list. Create fills reference assemblies first, then
 * settings, then projects. Settings and projects resolve types through the TypeResolver, which
 * adds definitions and assembly references back into this solution. One GUID-based namespace is
 * made per solution for all custom types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Common.SDK.System.Properties;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.SDK;
using DomainProcessBase = Lanmeno.Beltaro.Domain.ProcessBase;
using DomainSolution = Lanmeno.Beltaro.Domain.Solution;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Solution : CodeItem<DomainSolution>
    {
        private Solution(DomainSolution domainSolution) : base(domainSolution)
        {
            var customTypesNamespace = SyntaxHelpers.CreateValidIdentifier($"CustomTypes_{Guid.NewGuid():N}");

            // TypeResolver is created first because Settings needs it. Its constructor only reads
            // this solution's domain item; it writes to CustomTypeDefinitions and
            // ReferenceAssemblies later, when types are registered or resolved after this
            // constructor has set them.
            TypeResolver = new TypeResolver(this, customTypesNamespace);
            FunctionResolver = new FunctionResolver();
            CustomTypeDefinitions = new CustomTypeDefinitions(customTypesNamespace);
            Projects = new CodeItemCollection<Project>();
            Settings = new Settings(TypeResolver);
            ReferenceAssemblies = new Plugin.Compiler.ReferenceAssemblies();
            AssemblyFileName = $"{domainSolution.Name}.dll";
        }

        public Settings Settings { get; }

        public CustomTypeDefinitions CustomTypeDefinitions { get; }

        public CodeItemCollection<Project> Projects { get; }

        public FunctionResolver FunctionResolver { get; }

        public TypeResolver TypeResolver { get; }

        public Plugin.Compiler.ReferenceAssemblies ReferenceAssemblies { get; }

        public string AssemblyFileName { get; }

        public static Solution Create(DomainSolution domainSolution, IEnumerable<string> processesToIncludeIds = null)
        {
            var solution = new Solution(domainSolution);

            solution.PopulateReferenceAssemblies();
            solution.PopulateSettings();
            solution.PopulateProjects(processesToIncludeIds);

            return solution;
        }

        private void PopulateProjects(IEnumerable<string> processesToIncludeIds)
        {
            // With a filter, only projects containing at least one listed process are kept, each
            // once. Project and descendant pairs are filtered by id, grouped by project Id, and
            // the first project of each group is taken. For ids {"a"}, projects P1 (a, b) and P2
            // (c) give just P1.
            var domainProjects = processesToIncludeIds == null
                ? DomainItem.Projects
                : DomainItem.Projects.SelectMany(project => project.GetDescendantsOfType<DomainProcessBase>(),
                                                 (project, processBase) => new { project, processBase })
                            .Where(c => processesToIncludeIds.Contains(c.processBase.Id)).GroupBy(c => c.project.Id, c => c.project).Select(projects => projects.First());

            foreach (var domainProject in domainProjects)
                Projects.Add(Project.Create(domainProject, this, processesToIncludeIds));
        }

        private void PopulateSettings()
        {
            Settings.Add(DomainItem.Settings);
        }

        private void PopulateReferenceAssemblies()
        {
            // These assemblies are referenced by every compilation, in addition to those added as
            // compiled types are resolved.
            ReferenceAssemblies.Add(
                typeof(object).Assembly,
                typeof(IQueryable).Assembly,
                typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly,
                typeof(Reference<>).Assembly,
                typeof(NextResult).Assembly,
                typeof(IProcessContext).Assembly,
                typeof(System.Xml.Serialization.XmlTypeAttribute).Assembly,
                typeof(System.Collections.Generic.Stack<>).Assembly,
                Assembly.Load("netstandard, Version=2.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51")
            );
        }
    }
}
