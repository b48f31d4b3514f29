namespace ZALRIRO.Common.Utils.Models
{
    /// <summary>
    /// Plain data holder with no checks. Groups and all strings may be null.
    /// </summary>
    public class User
    {
        public User()
        {
        }

        public int Id { get; set; }
        public string Username { get; set; }

        /// <summary>
        /// Each string is routed to matching group by the key
        /// </summary>
        public string[] Groups { get; set; }

        public string Email { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string PhoneNumber { get; set; }
        public bool External { get; set; }

        [System.Obsolete("Not in use")]
        public bool IsAdmin { get; set; }
    }
}
