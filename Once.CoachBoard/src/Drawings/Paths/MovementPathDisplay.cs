/*
 * Three choices for showing movement paths: none, selected only, or all.
 */
namespace Once.CoachBoard.Drawings.Paths;

public enum MovementPathDisplay
{
    Off,
    Selected,
    All,
}
