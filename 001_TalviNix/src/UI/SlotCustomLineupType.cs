/*
 * Internal enum for lineup slots: zero means anyone, and negative values mean empty, human or AI.
 */
namespace TalviNix.UI
{
    enum SlotCustomLineupType
    {
        ANYONE = 0,
        EMPTY = -1,
        HUMAN = -2,
        AI = -3
    }
}
