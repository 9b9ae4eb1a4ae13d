/*
 * VK profile fields from a server reply, copied into the save.
 */
namespace Assets.Scripts.Domain.Social
{
    public class VkProperties
    {
        public string vkPhotoUrl { get; set; }
        public string vkFirstName { get; set; }
        public string vkLastName { get; set; }
    }
}
