using System.Collections.Generic;
using ServiceDefinitions.Server;

namespace Obbezo.Components.FacialRecognition.Models {
    /// <summary>
    /// One reading in progress: the worker's site data, the photo taken and the server's answer.
    /// </summary>
    public class CurrentReadingDetails {
        public Dictionary<string, string> userData { get; set; }
        public byte[] userPicture { get; set; }
        public LogUserAccessResponse serverResponse { get; set; }
    }
}
