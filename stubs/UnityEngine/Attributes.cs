// Stand-in for Unity's inspector attributes and UnityException; the attributes only mark, except SerializeField (used by Instantiate).
using System;

namespace UnityEngine
{
    // Unrestricted, as in Unity: the project puts it on auto-properties too.
    public sealed class HideInInspector : Attribute { }

    /// <summary>A non-public field marked with it is copied by Object.Instantiate.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header) => this.header = header;
    }

    public sealed class SpaceAttribute : Attribute
    {
        public readonly float height;

        public SpaceAttribute(float height) => this.height = height;
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
