/*
 * This is the second error shape the API tries: an "errors" array, from which the first entry with
 * a message is used.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
 
namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    [DebuggerDisplay("{Errors}")]
    public class Errors
    {
        [DataMember(Name = "errors")]
        public Error[] Error { get; set; }
    }
}
