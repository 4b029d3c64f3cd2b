/*
 * Defines a test project as a Folder that always reports itself as inside a test project. Copying
 * one through the id map produces another TestProject.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Undo;

namespace Lanmeno.Beltaro.Domain
{
    public class TestProject : Folder
    {
        public TestProject(TestProject copyFrom, ref Dictionary<string, string> idMap) : base(copyFrom, ref idMap)
        {
        }

        public TestProject(string? name, string? id = null) : base(name, id)
        {
        }

        public override bool IsInTestProject() { return true; }

        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string? newId = null)
        {
            return new TestProject(this, ref idMap);
        }
    }
}
