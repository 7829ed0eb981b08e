/*
 * Holds install attribution results deserialized from JSON keys such as af_status and
 * media_source, and usable wherever IResponse is expected. ToString prints every field for
 * logging. Equals and GetHashCode compare by value over all eight fields, so separately created
 * instances with identical fields match.
 */
using Newtonsoft.Json;
using Server.Response;

namespace Tracking
{
    public class ConversionData : IResponse
    {
        /// <summary>
        /// Shared instance with every field at its default, for when no data exists.
        /// </summary>
        public static readonly ConversionData Empty = new ConversionData();

        [JsonProperty("af_status")]
        public string Status { get; set; }

        [JsonProperty("is_first_launch")]
        public bool IsFirstLaunch { get; set; }

        [JsonProperty("af_message")]
        public string Message { get; set; }

        [JsonProperty("media_source")]
        public string MediaSource { get; set; }

        [JsonProperty("campaign")]
        public string Campaign { get; set; }

        [JsonProperty("country_code")]
        public string Country { get; set; }

        [JsonProperty("install_time")]
        public string InstallTime { get; set; }

        [JsonProperty("click_time")]
        public string ClickTime { get; set; }

        public override string ToString() {
            return
                $"{nameof(Status)}: {Status}, {nameof(IsFirstLaunch)}: {IsFirstLaunch}, {nameof(Message)}: {Message}, {nameof(MediaSource)}: {MediaSource}, {nameof(Campaign)}: {Campaign}, {nameof(Country)}: {Country}, {nameof(InstallTime)}: {InstallTime}, {nameof(ClickTime)}: {ClickTime}";
        }

        /// <summary>
        /// A ConversionData argument goes to the field comparison. Anything else, including null,
        /// falls back to reference equality and so returns false.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is ConversionData cd) {
                return cd.Equals(this);
            }

            return base.Equals(obj);
        }

        protected bool Equals(ConversionData other) {
            return string.Equals(Status, other.Status) && IsFirstLaunch == other.IsFirstLaunch &&
                   string.Equals(Message, other.Message) && string.Equals(MediaSource, other.MediaSource) &&
                   string.Equals(Campaign, other.Campaign) && string.Equals(Country, other.Country) &&
                   string.Equals(InstallTime, other.InstallTime) && string.Equals(ClickTime, other.ClickTime);
        }

        /// <summary>
        /// Each field is folded in by multiplying the running hash by 397 and XORing, with null
        /// strings counting as 0. unchecked lets the multiplication wrap instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                var hashCode = (Status != null ? Status.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsFirstLaunch.GetHashCode();
                hashCode = (hashCode * 397) ^ (Message != null ? Message.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MediaSource != null ? MediaSource.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Campaign != null ? Campaign.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Country != null ? Country.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InstallTime != null ? InstallTime.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ClickTime != null ? ClickTime.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
