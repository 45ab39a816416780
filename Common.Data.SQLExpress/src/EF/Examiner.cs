namespace Common.Data.SQLExpress.EF
{
    using System;

    /// <summary>
    /// The examiner row that each new user gets. UserId refers to the user.
    /// </summary>
    public class Examiner
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
    }
}
