/*
 * Fills the friends leaderboard bar for one level. Open chooses between the unlinked state, which
 * resets every start-level icon to the default picture, and the linked state, which rebuilds
 * Friends from ServiceController's last friends response plus the player's own save.
 * UpdateUI(string) ranks those entries by high score and, while the start-level or win view is
 * showing, points the icons and the your-best text at the top entry. The parameterless UpdateUI
 * replays the last level, but only while the bar is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Domain;
using EZData;
using UnityEngine;

namespace Assets.Scripts.NData
{
    public class SocialBarView : ToggleVisibilityView
    {
        /// <summary>
        /// Row views bound to the bar; the collection is cleared and refilled on each update rather
        /// than edited in place.
        /// </summary>
        private readonly Collection<FriendOnBarView> _privateFriends = new Collection<FriendOnBarView>(false);
        private readonly Property<bool> _privateIsLinkedToFacebookProperty = new Property<bool>();

        /// <summary>
        /// The level last shown, kept so the parameterless UpdateUI can rebuild the same list.
        /// </summary>
        public string currentLevel { get; set; }

        public Collection<FriendOnBarView> Friends { get { return _privateFriends; } }

        public Property<bool> IsLinkedToFacebookProperty { get { return _privateIsLinkedToFacebookProperty; } }
        public bool IsLinkedToFacebook { get { return IsLinkedToFacebookProperty.GetValue(); } set { IsLinkedToFacebookProperty.SetValue(value); } }

        public void Open(string levelName)
        {
            if (!ServiceController.instance.socialNetwork.hasPlayerId)
            {
                IsLinkedToFacebook = false;
                UnityEngine.Object.FindObjectsOfType<StartLevelViewIconController>().ToList().ForEach((bar) => bar.SetPicture(LevelsController.instance.defaultPicture));
                OpenIt();
                return;
            }
            IsLinkedToFacebook = true;
            Friends.Clear();
            // When the player is linked but no friends response exists yet, the method returns
            // with Friends already cleared and without calling OpenIt.
            if (ServiceController.instance.lastFriendsResponse == null)
            {
                return;
            }
            UpdateUI(levelName);
            OpenIt();
        }

        private void UpdateUI(string levelName)
        {
            currentLevel = levelName;
            // Friends are kept when their last level is at or above this level number, capped at
            // the last level, and they have a score on this level.
            var number = LevelsController.NotMoreThanLast(ServiceController.GetOnlyNumber(levelName));
            Friends.Clear();
            List<Friend> friendsOnLevel = ServiceController.instance.lastFriendsResponse.friends.Where(friend => friend.getLastLevelNumber() >= number && friend.levels.ContainsKey(levelName)).ToList();
            Domain.Save save = ServiceController.instance.save;
            if (save.levels.ContainsKey(levelName))
            {
               // The player is added as a Friend built from the save, so the same sort and ranking
               // apply to them; their name is the social network's first name.
               friendsOnLevel.Add(new Friend{fbPlayerId = save.fbPlayerId, vkPlayerId = save.vkPlayerId, levels = save.levels, name = ServiceController.instance.socialNetwork.firstName});
            }
            // Sorts by descending high score; every entry has a score on this level.
            friendsOnLevel.Sort((friend1, friend2) => friend2.levels[levelName].highScore.CompareTo(friend1.levels[levelName].highScore));
            // Rank starts at 1.
            int position = 1;
            foreach (Friend friend in friendsOnLevel)
            {
               // Names are cut at the first space, and an empty name shows as Player. With scores
               // 900, 500 and 500 the ranks are 1, 2 and 3, so tied scores still get distinct
               // numbers.
               Friends.Add(new FriendOnBarView
                {
                    Id = ServiceController.instance.socialNetwork.getIdOf(friend), 
                    Name = string.IsNullOrEmpty(friend.name)?"Player" : friend.name.Split(' ')[0], 
                    Number = position, 
                    Score = friend.levels[levelName].highScore.ToString()
                });
                position++;
            }
            if (friendsOnLevel.Count > 0)
            {
                if (ViewModel.UI.StartLevelView.IsVisible || ViewModel.UI.WinView.IsVisible)
                {
                    SetBeatYouOrFriendBest(friendsOnLevel, save, levelName);
                }
            }
        }

        private static void SetBeatYouOrFriendBest(List<Friend> friendsOnLevel, Domain.Save save, String levelName)
        {
           // friendsOnLevel is sorted and non-empty here, so index 0 holds the highest score. The
           // icon texture is looked up by that entry's id, and the text uses beat_your_best when
           // that id is the player's own and beat_friend_best otherwise.
           var bestFriend = friendsOnLevel[0];
            UnityEngine.Object.FindObjectsOfType<StartLevelViewIconController>().ToList().ForEach((bar) => bar.SetPicture(LevelsController.instance.textures[ServiceController.instance.socialNetwork.getIdOf(bestFriend)]));
            ViewModel.UI.StartLevelView.YourBestText = String.Format(Localization.instance.Get(ServiceController.instance.socialNetwork.getIdOf(bestFriend).Equals(ServiceController.instance.socialNetwork.playerId)?"beat_your_best" : "beat_friend_best"), bestFriend.levels[levelName].highScore);
        }

        public void UpdateUI()
        {
            if (!IsVisible)
            {
                return;
            }
            UpdateUI(currentLevel);
        }

        public void Close()
        {
            CloseIt();
        }
    }
}
