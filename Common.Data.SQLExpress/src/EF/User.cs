/*
 * Entity for an application user account: a guid, optional creation and update times, username and
 * password text, two integer access levels, an active flag, and the examiner records linked to
 * this user.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    using System.Collections.Generic;
    
    public class User
    {
        public User()
        {
            this.Examiners = new HashSet<Examiner>();
        }
    
        public int id { get; set; }
        public Nullable<System.Guid> guid { get; set; }
        public Nullable<System.DateTime> createddate { get; set; }
        public Nullable<System.DateTime> updateddate { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public Nullable<int> HighestAccessLevel { get; set; }
        public Nullable<int> DefaultAccessLevel { get; set; }
        public Nullable<bool> active { get; set; }
    
        public virtual ICollection<Examiner> Examiners { get; set; }
    }
}
