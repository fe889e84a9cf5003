// Stand-in for UnityEngine's inspector and component attributes (RequireComponent is honoured by AddComponent).
using System;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    /// <summary>
    /// Nothing here sets m_Type2, unlike Unity, whose three-type constructor fills it.
    /// </summary>
    public Type m_Type0, m_Type1, m_Type2;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditMode : Attribute { }

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class SpaceAttribute : Attribute
{
    public readonly float height;
    public SpaceAttribute() { height = 8f; }
    public SpaceAttribute(float height) { this.height = height; }
}
