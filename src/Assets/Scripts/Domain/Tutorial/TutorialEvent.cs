/*
 * Defines the tutorial events, each with an explicit value from 0 to 2.
 */
namespace Assets.Scripts.Domain.Tutorial
{
    public enum TutorialEvent
    {
        CloseModalView = 0,
        Init = 1,
        Pop = 2
    }
}
