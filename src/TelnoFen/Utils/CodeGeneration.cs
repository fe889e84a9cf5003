/*
 * Describes fields and methods for generated code. Each description is known by its member name,
 * which Name returns.
 */
using System;

namespace TelnoFen.Utils
{
    public abstract class DynamicType : IEquatable<DynamicType>
    {
        public AccessibilityFlags flags;
        public string typeName;
        public string comment;

        public abstract string Name { get; }

        /// <summary>
        /// Compares names only, so two methods with the same name but different args, types or
        /// bodies count as equal.
        /// </summary>
        public bool Equals(DynamicType other)
        {
            return Name == other.Name;
        }
    }

    public class DynamicMemberType : DynamicType
    {
        public string memberName;

        public override string Name { get { return memberName; } }
    }

    public class DynamicFieldType : DynamicMemberType
    {
        public DynamicFieldType(string name, string typeName)
        {
            memberName = name;
            this.typeName = typeName;
        }
    }

    public class DynamicMethodType : DynamicMemberType
    {
        public string[] args;
        public string returnType;
        public string body;

        public DynamicMethodType(string methodName)
        {
            memberName = methodName;
        }
    }
}
