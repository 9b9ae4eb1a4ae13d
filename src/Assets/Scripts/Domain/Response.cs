/*
 * Server reply read by the post handler: friends, an optional better save and VK profile fields.
 */
using System.Collections.Generic;
using Assets.Scripts.Domain.Social;

namespace Assets.Scripts.Domain
{
    public class Response
    {
        public List<Friend> friends { get; set; }
        public Save betterSave { get; set; }
        public VkProperties vkProperties { get; set; }
    }
}
