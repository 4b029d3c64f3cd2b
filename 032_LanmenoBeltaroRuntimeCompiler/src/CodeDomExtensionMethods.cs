using System.CodeDom;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal static class CodeDomExtensionMethods
    {
        /// <summary>
        /// UserData key that holds the project-level name of a generated member.
        /// </summary>
        public const string UserData_BeltaroName = "BeltaroName";
        public const string UserData_CustomType = "CustomType";

        /// <summary>
        /// Linear scan that returns the first member whose BeltaroName matches exactly (ordinal,
        /// case-sensitive), or null when none matches.
        /// </summary>
        public static CodeTypeMember GetItemWithBeltaroName(this CodeTypeMemberCollection members, string name)
        {
            foreach (CodeTypeMember member in members)
            {
                if (member.UserData[UserData_BeltaroName] != null && member.UserData[UserData_BeltaroName].ToString() == name)
                {
                    return member;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the reference carries no custom type; the cast throws if the stored
        /// value is not a CodeTypeDeclaration.
        /// </summary>
        public static CodeTypeDeclaration GetCustomType(this CodeTypeReference m)
        {
            return (CodeTypeDeclaration)m.UserData[UserData_CustomType];
        }
    }
}
