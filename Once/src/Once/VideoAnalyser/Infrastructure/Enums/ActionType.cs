/*
 * Action categories with explicit values from 1, so a zero default matches no member.
 */
namespace Once.VideoAnalyser.Infrastructure.Enums
{
    public enum ActionType
    {
        Attacking = 1,
        Defending = 2,
        Other = 3
    }
}
