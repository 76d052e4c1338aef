/*
 * Data contract for an error body with a code, a message and nested data holding a status;
 * DebuggerDisplay shows only the message.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    [DebuggerDisplay("{Message}")]
    public class Error
    {
        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "data")]
        public ErrorData Data { get; set; }

        [DataContract]
        public class ErrorData
        {
            /// <summary>
            /// Status is kept as a string, not parsed as a number.
            /// </summary>
            [DataMember(Name = "status")]
            public string Status { get; set; }
        }
    }
}
