/*
 * LoginInfo row linking an optional user id to a device id; new instances default to status 1 and
 * the current time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("LoginInfo")]
    public class LoginInfo
    {
        public int LoginInfoId { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }
        public int StatusId { get; set; } = 1;
        public DateTime? InsertionDate { get; set; } = DateTime.Now;
    }
}
