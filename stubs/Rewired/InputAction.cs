// Stand-in for Rewired's InputAction, InputCategory, InputMapCategory and InputLayout: the input data entries.
namespace Rewired
{
    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public InputActionType type { get; internal set; }
        internal int categoryId;
        public string descriptiveName { get; internal set; }
        public string positiveDescriptiveName { get; internal set; }
        public string negativeDescriptiveName { get; internal set; }
    }

    internal class InputCategory
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
    }

    internal class InputMapCategory : InputCategory
    {
    }

    internal class InputLayout
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public ControllerType controllerType { get; internal set; }
    }
}
