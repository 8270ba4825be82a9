// Stand-in for Rewired's ActionElementMap: one binding of a controller element to an action inside a ControllerMap.
namespace Rewired
{
    public class ActionElementMap
    {
        static int _nextId = 1;

        public int id { get; internal set; }
        internal int actionId;
        public int elementIdentifierId { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public ControllerMap controllerMap { get; internal set; }

        internal ActionElementMap()
        {
            id = _nextId++;
        }

        internal ActionElementMap CopyTo(ControllerMap map)
        {
            return new ActionElementMap
            {
                actionId = actionId, elementIdentifierId = elementIdentifierId, elementType = elementType,
                axisRange = axisRange, axisContribution = axisContribution, controllerMap = map
            };
        }

        /// <summary>Whether this binding belongs in a field of the given range: full-axis bindings in the full field, the others by the pole they feed.</summary>
        public bool ShowInField(AxisRange fieldAxisRange)
        {
            bool fullAxis = elementType == ControllerElementType.Axis && axisRange == AxisRange.Full;
            switch (fieldAxisRange)
            {
                case AxisRange.Full: return fullAxis;
                case AxisRange.Positive: return !fullAxis && axisContribution == Pole.Positive;
                default: return !fullAxis && axisContribution == Pole.Negative;
            }
        }

        /// <summary>What this binding adds to its action for an element value.</summary>
        internal float Evaluate(float v)
        {
            float r;
            if (elementType == ControllerElementType.Button)
            {
                r = v > 0.5f ? 1f : 0f;
            }
            else if (axisRange == AxisRange.Full)
            {
                r = v;
            }
            else if (axisRange == AxisRange.Positive)
            {
                r = v > 0f ? v : 0f;
            }
            else
            {
                r = v < 0f ? -v : 0f;
            }
            return axisContribution == Pole.Negative ? -r : r;
        }
    }
}
