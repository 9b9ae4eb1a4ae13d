/*
 * Puts the board into a lesson state and back: chosen cats turn green while the rest are disabled
 * and dimmed, a localized message shows in the tutorial view, and EnableAll undoes it all.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    public class TutorialUtils
    {
        public static void Run(Array2D<CatController> cats, HashSet<CatController> active, string messageId, string hostSpriteName = "ColonelMeow")
        {
            InitSet(cats, active);
            ShowMessage(Localization.instance.Get(messageId), hostSpriteName);
        }

        /// <summary>
        /// Keys use the "col:row" form Array2D.Get parses; repeated keys collapse into one cat in
        /// the set, while the pointer still gets the list as given.
        /// </summary>
        public static void Run(Array2D<CatController> cats, List<string> keys, string messageId, bool runPointer = false, string hostSpriteName = "ColonelMeow" )
        {
            HashSet<CatController> active = new HashSet<CatController>();
            keys.ForEach(key =>
            {
                active.Add(cats.Get(key));
            });

            Run(cats, active, messageId, hostSpriteName);
            if (runPointer)
                PointerController.instance.RunPointer(keys);
        }

        public static void InitSet(Array2D<CatController> cats, HashSet<CatController> active)
        {
            // Every cat on the board is touched: active ones turn green, others are disabled and
            // dimmed to 0.2 alpha while keeping their color.
            cats.ForEach((cat, col, row) =>
            {
                if (!active.Contains(cat))
                    MakeItInactive(cat);
                else
                    MakeItGreen(cat);
            });
        }

		/// <summary>
		/// Only restores full alpha for the given cats; IsDisabled stays as it was.
		/// </summary>
		public static void SetVisibleActive(Array2D<CatController> cats, HashSet<CatController> active)
		{
			cats.ForEach((cat, col, row) =>
			{
				if (active.Contains(cat))
					MakeItActive(cat);
			});
		}

        public static void MakeItGreen(CatController cat)
        {
            cat.Color = CatColor.Green;
            cat.UpdateView();
        }

        public static void MakeItSuper(CatController cat)
        {
            cat.CatBlockType = CatBlockType.SuperCatHorizontal;
            cat.UpdateView();
        }

        public static void MakeItInactive(CatController cat)
        {
            cat.IsDisabled = true;
            cat.SetAlpha(0.2f);
        }

		public static void MakeItActive(CatController cat)
		{
			cat.SetAlpha(1f);
		}

		/// <summary>
		/// Resets every cat to enabled at full alpha, then stops the pointer and closes the
		/// non-modal tutorial view.
		/// </summary>
		public static void EnableAll(Array2D<CatController> cats)
		{
			cats.ForEach((cat, col, row) =>
			{
				cat.IsDisabled = false;
				cat.SetAlpha(1);
			});

		    PointerController.instance.Stop();
		    ViewModel.UI.TutorialView.CloseIt();
		}

        /// <summary>
        /// Shows in the non-modal tutorial view; ShowModalMessage uses the modal one.
        /// </summary>
        public static void ShowMessage(string message, string hostSpriteName = "ColonelMeow")
        {
            ViewModel.UI.TutorialView.OpenIt();
            ViewModel.UI.TutorialView.Text = message;
            ViewModel.UI.TutorialView.HostSpriteName = hostSpriteName;
        }

        public static void ShowModalMessage(string message, string hostSpriteName = "ColonelMeow")
        {
            ViewModel.UI.TutorialModalView.OpenIt();
            ViewModel.UI.TutorialModalView.Text = message;
            ViewModel.UI.TutorialModalView.HostSpriteName = hostSpriteName;
        }

        /// <summary>
        /// Closes both the modal and non-modal views.
        /// </summary>
        public static void HideMessages()
        {
            ViewModel.UI.TutorialModalView.Close();
            ViewModel.UI.TutorialView.CloseIt();
            
        }
    }
}
