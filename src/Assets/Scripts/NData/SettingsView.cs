/*
 * Backs the settings screen with bindable music and sound volumes, a linked-to-social-network
 * flag, a greeting and sign-in and sign-out texts. Opening shows the view and then refreshes the
 * greeting and link flag from ServiceController's social network. Signing out logs out, refreshes
 * this view and the social bar, and clears the friends shown on the map's level buttons. Close
 * hides the view and then calls SaveSettings.
 */
using System;
using EZData;
using System.Collections.Generic;

namespace Assets.Scripts.NData
{
    public class SettingsView : ToggleVisibilityView
    {
        private readonly Property<float> _privateMusicVolumeProperty = new Property<float>();
        private readonly Property<float> _privateSoundVolumeProperty = new Property<float>();
        private readonly Property<bool> _privateIsLinkedToFacebookProperty = new Property<bool>();
        private readonly Property<string> _privateFacebookGreetingTextProperty = new Property<string>();
        private readonly Property<string> _privateSignInTextProperty = new Property<string>();
        private readonly Property<string> _privateSignOutTextProperty = new Property<string>();

        public Property<float> MusicVolumeProperty { get { return _privateMusicVolumeProperty; } }
        public float MusicVolume { get { return MusicVolumeProperty.GetValue(); } set { MusicVolumeProperty.SetValue(value); } }

        public Property<float> SoundVolumeProperty { get { return _privateSoundVolumeProperty; } }
        public float SoundVolume { get { return SoundVolumeProperty.GetValue(); } set { SoundVolumeProperty.SetValue(value); } }

        public Property<bool> IsLinkedToFacebookProperty { get { return _privateIsLinkedToFacebookProperty; } }
        public bool IsLinkedToFacebook { get { return IsLinkedToFacebookProperty.GetValue(); } set { IsLinkedToFacebookProperty.SetValue(value); } }

        public Property<string> FacebookGreetingTextProperty { get { return _privateFacebookGreetingTextProperty; } }
        public string FacebookGreetingText { get { return FacebookGreetingTextProperty.GetValue(); } set { FacebookGreetingTextProperty.SetValue(value); } }

        public Property<string> SignInTextProperty { get { return _privateSignInTextProperty; } }
        public string SignInText { get { return SignInTextProperty.GetValue(); } set { SignInTextProperty.SetValue(value); } }

        public Property<string> SignOutTextProperty { get { return _privateSignOutTextProperty; } }
        public string SignOutText { get { return SignOutTextProperty.GetValue(); } set { SignOutTextProperty.SetValue(value); } }


        public void Open()
        {
            OpenIt();
            UpdateUI();
        }

        /// <summary>
        /// The greeting is rebuilt only when hasPlayerId is true; after sign-out the old text is
        /// left in place and only IsLinkedToFacebook changes to false.
        /// </summary>
        private void UpdateUI()
        {
            if (ServiceController.instance.socialNetwork.hasPlayerId)
            {
                // The localized greeting pattern receives the player's first name as argument {0}.
                FacebookGreetingText = String.Format(Localization.instance.Get("greeting"), ServiceController.instance.socialNetwork.firstName);
            }
            ViewModel.UI.SettingsView.IsLinkedToFacebook = ServiceController.instance.socialNetwork.hasPlayerId;
        }

        /// <summary>
        /// Only starts sign-in; unlike SignOut, nothing here refreshes the UI afterwards.
        /// </summary>
        public void SignIntoFacebook()
        {
            ServiceController.instance.socialNetwork.signIn();
        }

        public void SignOut()
        {
            ServiceController.instance.SocialNetworkLogout();
            UpdateUI();
            ViewModel.UI.SocialBarView.UpdateUI();
            // Buttons are refreshed without the next-level animation, and an empty friends list
            // replaces the previous one.
            LevelsController.instance.UpdateLevelButtons(false);
            LevelsController.instance.UpdateFriends(new List<Domain.Friend>());
        }

        public void Close()
        {
            CloseIt();
            ServiceController.instance.SaveSettings();
        }

    }

   
}
