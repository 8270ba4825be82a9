/*
 * Tracks which hints, by declared id, are cleared, and counts the cleared hints.
 */
namespace TalviNix.Progression
{
    public interface ILearningMode
    {
        bool IsHintCleared(int declaredHintId);
        void ClearHint(int declaredHintId);
        int GetClearedHintsCount();
    }
}
