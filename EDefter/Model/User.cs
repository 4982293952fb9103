/*
 * User row with the VKN, the password hash UserLogin stores and a login counter; InsertionDate
 * defaults to the local time as a 14-digit yyyyMMddHHmmss string.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("User")]
    public class User
    {
        public int UserId { get; set; }
        public string VKN { get; set; }
        public string UserPassword { get; set; }
        public int LoginCount { get; set; }
        public int? StatusId { get; set; } = 1;
        public string InsertionDate { get; set; } = DateTime.Now.ToString("yyyyMMddHHmmss");
    }
}
