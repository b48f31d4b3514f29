using System;

namespace ZALRIRO.Common.Utils.Models
{
    public class Session
    {
        /// <summary>
        /// Leaves Type at its enum default. Created is UTC in the round-trip "o" format.
        /// </summary>
        public Session()
        {
            Created = DateTime.UtcNow.ToString("o");
        }

        public Session(string guid, string application = null, string[] groups = null)
        {
            Guid = guid;
            Application = application;
            Groups = groups;
            Type = SessionType.Other;
            Created = DateTime.UtcNow.ToString("o");
        }

        public Session(
            int id,
            string username,
            string token = null,
            string firstName = null,
            string lastName = null,
            string email = null,
            string phonenumber = null,
            string[] groups = null,
            string application = null,
            string tokenCreated = null)
        {
            Id = id;
            Username = username;
            Token = token;
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            PhoneNumber = phonenumber;
            Groups = groups;
            Application = application;
            // Stores the given token time as is, so a missing tokenCreated leaves Created null
            // instead of now.
            Created = tokenCreated; //keep token creation time
            Type = SessionType.User;
        }

        public Session(
            int id,
            string username,
            string token = null,
            string firstName = null,
            string lastName = null,
            string email = null,
            string[] groups = null,
            string application = null)
        {
            Id = id;
            Username = username;
            Token = token;
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            Groups = groups;
            Application = application;
            Created = DateTime.UtcNow.ToString("o");
            Type = SessionType.User;
        }

        /// <summary>
        /// User ID
        /// </summary>
        public int Id { get; internal set; }

        /// <summary>
        /// For "external" session Id's that does not correspond to a User ID, we will error on the side of caution and NO GUIDS are permitted as valid IDs - no exceptions.
        /// </summary>
        public string Guid { get; internal set; }

        /// <summary>
        /// For user sessions this is the username, otherwise it is for internal aggregation purposes
        /// </summary>
        public string Username { get; internal set; }
        public string FirstName { get; internal set; }
        public string LastName { get; internal set; }
        public string Email { get; internal set; }
        public string PhoneNumber { get; internal set; }
        public string Token { get; internal set; }
        public string Application { get; internal set; }
        public string[] Groups { get; internal set; }
        public string Created { get; internal set; }

        public SessionType Type { get; internal set; }
        public AccountType AccountType { get; internal set; }
    }
}
