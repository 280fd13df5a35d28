/*
 * Request for logging one user access: the user detail map, an optional image, a timestamp and
 * optional confirmation info.
 */
using System;
using System.Collections.Generic;

namespace ServiceDefinitions.Server
{
    public class LogUserAccessRequest
    {
        public Dictionary<string, string> UserDetail { get; set; }
        public byte[] UserImage { get; set; }
        /// <summary>
        /// Defaults to the moment the object is created, with the local offset.
        /// </summary>
        public DateTimeOffset? Timestamp { get; set; } = DateTimeOffset.Now;

        public int? ConfirmationInfo { get; set; }

        /// <summary>
        /// UserDetail must be non-null; a null map throws ArgumentNullException.
        /// </summary>
        public LogUserAccessRequest(Dictionary<string, string> userDetail)
        {
            UserDetail = userDetail ?? throw new ArgumentNullException(nameof(userDetail));
        }
    }
}
