using System.Runtime.Serialization;

namespace x_commonLanlavia
{
    [DataContract]
    public class BaseResponse
    {
        [DataMember]
        public bool Success { get; set; }

        /// <summary>
        /// The server's explanation, mostly for a refused request.
        /// </summary>
        [DataMember]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// False when the app's version is below the lowest one the server still supports.
        /// </summary>
        [DataMember]
        public bool IsVersionSupported { get; set; } = true;
    }
}
