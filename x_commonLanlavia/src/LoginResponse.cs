/*
 * Login reply contract that adds a token and a password-expiry flag to the inherited response
 * members.
 */
using System.Runtime.Serialization;

namespace x_commonLanlavia
{
    [DataContract]
    public class LoginResponse : BaseResponse
    {
        [DataMember]
        public string Token { get; set; } = string.Empty;

        [DataMember]
        public bool IsPasswordExpired { get; set; }
    }
}
