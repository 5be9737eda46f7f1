/*
 * Entity mapped to the Blacklist table and keyed by Account, holding an expiry time, a user, an
 * email and a remark.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace RalteTec.Models
{

    [Table("Blacklist")]
    public class Blacklist
    {
        [Key]
        public string Account { get; set; }
        public DateTime Expire { get; set; }
        public string User { get; set; }
        public string Email { get; set; }
        public string Remark { get; set; }
    }
}
