// Stand-in for Bolt's NetworkTransform: a replicated transform property (its state keeps the Transform it moves).

namespace Bolt
{
    public class NetworkTransform
    {
    }
}
