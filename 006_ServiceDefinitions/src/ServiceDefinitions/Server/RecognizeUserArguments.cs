/*
 * Arguments for face recognition at a site, checked when constructed.
 */
using SolviTro.Core.Extensions;
using System;

namespace ServiceDefinitions.Server
{
    public class RecognizeUserArguments
    {
        public string SiteId { get; set; }
        public byte[] UserImage { get; set; }
        /// <summary>
        /// Defaults to the creation moment, with the local offset.
        /// </summary>
        public DateTimeOffset? Timestamp { get; set; } = DateTimeOffset.Now;
        public int? ConfirmationInfo { get; set; }

        public RecognizeUserArguments(string siteId, byte[] userImage)
        {
            // A null, empty or whitespace site id throws ArgumentNullException.
            SiteId = siteId.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(siteId)); ;
            // A null image throws, but an empty array is accepted.
            UserImage = userImage ?? throw new ArgumentNullException(nameof(userImage));
        }
    }
}
