/*
 * VK side of the social network abstraction; unlike Facebook, the photo and first name come from
 * save fields that the server reply fills in.
 */
using UnityEngine;

namespace Assets.Scripts.Domain.Social
{
    public class VKSocialNetwork : SocialNetwork
    {
        public string signInTextId
        {
            get { return "sign_into_vk"; }
        }

        public string signOutTextId
        {
            get { return "sign_out_vk"; }
        }

        public string postUrl
        {
            get { return "https://backend.example/api/catdream/vk/post"; }
        }

        public bool isLinked
        {
            get
            {
                return ServiceController.instance.settings.isLinkedToVK;
                
            }
        }

        public bool hasPlayerId
        {
            // True only when the saved VK id is neither null nor empty.
            get { return !string.IsNullOrEmpty(ServiceController.instance.save.vkPlayerId); }
        }

        public string playerPhotoUrl
        {
            get { return ServiceController.instance.save.vkPhotoUrl; }
        }

        public string firstName
        {
            get { return ServiceController.instance.save.vkFirstName; }
        }

        public string playerId
        {
            get { return ServiceController.instance.save.vkPlayerId; }
        }

        /// <summary>
        /// Authorization is started by a static Java call named authorizeVK on an Android plugin
        /// class.
        /// </summary>
        public void signIn()
        {
            var pluginClass = new AndroidJavaClass("com.example.Prime31ActivitySharing.UnityPlayerActivityProxy");
            pluginClass.CallStatic("authorizeVK");
        }

        /// <summary>
        /// No plugin call is made on sign-out; only the linked flag and saved id are reset.
        /// </summary>
        public void signOut()
        {
            ServiceController.instance.settings.isLinkedToVK = false;
            ServiceController.instance.save.vkPlayerId = string.Empty;

        }

        public string getIdOf(Friend friend)
        {
            return friend.vkPlayerId;
        }

        /// <summary>
        /// Friends' photos are taken as stored on the friend record, not built from the id.
        /// </summary>
        public string getPhotoUrlOf(Friend friend)
        {
            return friend.vkPhotoUrl;
        }
    }
}
