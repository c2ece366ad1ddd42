// Stand-in for Android's Android.Runtime parts that the generated Resource designer names.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        // No resource ids exist without Android's resource build; nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}
