using System;

namespace Assets.Scripts.Domain.Tutorial
{
    /// <summary>
    /// A tutorial's step: what it waits for and what it then does.
    /// </summary>
    public class TutorialAction
    {
        public TutorialAction(TutorialEvent tutorialEvent, Action action)
        {
            this.tutorialEvent = tutorialEvent;
            this.action = action;
        }

        public TutorialEvent tutorialEvent { get; private set; }
        public Action action { get; private set; }
    }
}
