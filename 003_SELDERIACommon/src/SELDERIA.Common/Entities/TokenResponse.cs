/*
 * Reply type read by PostLoginAsync; JsonProperty maps the JSON keys access_token and .expires
 * onto Token and Expires.
 */
using Newtonsoft.Json;
using System;

namespace SELDERIA.Common.Entities
{
    public class TokenResponse
    {
        [JsonProperty(PropertyName = "access_token")]
        public string Token { get; set; }
        [JsonProperty(PropertyName = ".expires")]
        public DateTime Expires { get; set; }

        /// <summary>
        /// Codigo and TokenBlob have no attribute, so they bind by their own names.
        /// </summary>
        public int Codigo { get; set; }
        public string TokenBlob { get; set; }
    }
}
