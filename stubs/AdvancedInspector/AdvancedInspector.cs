// Stand-in for AdvancedInspector: inspector attributes without effect, and RangeFloat keeping its bounds.
using System;

namespace AdvancedInspector
{
    public class InspectAttribute : Attribute
    {
        public string MethodName { get; }

        public InspectAttribute() { }

        public InspectAttribute(string methodName) => MethodName = methodName;
    }

    public class RangeValueAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeValueAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [Serializable]
    public class RangeFloat
    {
        public float min;
        public float max;

        public RangeFloat(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
