/*
 * Holds one channel as Newtonsoft.Json reads it, with each property bound to a camelCase JSON key,
 * and adds two computed strings for display.
 */
using System;
using Newtonsoft.Json;

namespace Garvazo.Desktop.Models
{
    public class ChannelDto
    {
        [JsonProperty("id")] public Guid Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; } = "";
        [JsonProperty("description")] public string? Description { get; set; }
        [JsonProperty("avatarUrl")] public string? AvatarUrl { get; set; }
        [JsonProperty("coverUrl")] public string? CoverUrl { get; set; }
        [JsonProperty("isPublic")] public bool IsPublic { get; set; }
        [JsonProperty("createdBy")] public Guid CreatedBy { get; set; }
        [JsonProperty("creatorName")] public string CreatorName { get; set; }
        [JsonProperty("subscribersCount")] public int SubscribersCount { get; set; }
        [JsonProperty("isSubscribed")] public bool IsSubscribed { get; set; }
        [JsonProperty("isOwner")] public bool IsOwner { get; set; }
        [JsonProperty("createdAt")] public DateTime CreatedAt { get; set; }
        [JsonProperty("inviteLink")] public string? InviteLink { get; set; }

        /// <summary>
        /// Puts one fixed word after the count with no plural choice, so 5 gives "5 подписчиков".
        /// </summary>
        public string SubscribersText => $"{SubscribersCount} подписчиков";
        /// <summary>
        /// Takes Name's first character and upper-cases it with the current culture. A null or
        /// empty Name falls back to "?", so "news" gives "N".
        /// </summary>
        public string AvatarLetter => (string.IsNullOrEmpty(Name) ? "?" : Name)[0].ToString().ToUpper();
    }
}
