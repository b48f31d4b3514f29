/*
 * Issues and reads JWTs signed with HMAC-SHA256 whose claims describe either a user session or a
 * session keyed by a guid, and converts between those tokens and Session objects. Every public
 * entry point rejects a blank secret. The secret is read as Base64 and used as the symmetric key
 * for both signing and validation. CreateToken overloads write user details, one role claim per
 * group, an application claim and optionally a primarysid guid. ParseToken validates through
 * GetClaimsIdentity and ValidateToken and picks the session shape by whether primarysid is
 * present. Failures inside ValidateToken come back as null rather than exceptions.
 */
using System;
using System.Collections.Generic;
using static System.Convert;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using ZALRIRO.Common.Utils.Models;
using Microsoft.IdentityModel.Tokens;

namespace ZALRIRO.Common.Utils.Helpers
{
    /// <summary>
    /// Stateless: every member is static, and each call rebuilds its handler and key from the
    /// secret it is given.
    /// </summary>
    public class TokenManager
    {
        #region Private functions

        /// <summary>
        /// Returns the ClaimsIdentity of a token that passes ValidateToken, or null when validation
        /// fails or the principal's identity is not a ClaimsIdentity.
        /// </summary>
        private static ClaimsIdentity GetClaimsIdentity(string secret, string token)
        {
            if (string.IsNullOrWhiteSpace(secret))
                throw new ArgumentException("Missing secret");

            var principal = ValidateToken(secret, token);

            // The nullable tuple is null for every failure inside ValidateToken, so callers see
            // that failure only as a missing identity.
            if (principal == null) return null;

            var identity = principal.Value.Item1.Identity as ClaimsIdentity;
            if (identity == null) return null;
            return identity;
        }

        /// <summary>
        /// Returns the validated principal and token, or null in these cases: an empty token, a
        /// string that does not read as a JWT, a secret that is not Base64, a bad signature or a
        /// failed lifetime check. The catch swallows every exception.
        /// </summary>
        private static (ClaimsPrincipal, SecurityToken)? ValidateToken(string secret, string token)
        {
            try
            {
                if (string.IsNullOrEmpty(token)) return null;

                var tokenHandler = new JwtSecurityTokenHandler();
                // ReadToken throws on malformed input, which lands in the catch. A result that is
                // not a JwtSecurityToken returns null before any key is built.
                var jwtToken = tokenHandler.ReadToken(token) as JwtSecurityToken;
                if (jwtToken == null) return null;

                // The secret is decoded inside the try, so a secret that is not Base64 makes
                // validation return null instead of throwing.
                byte[] key = FromBase64String(secret);

                // Tokens without an expiry are rejected, and issuer and audience are not compared.
                // The signature is checked against the same symmetric key that CreateToken signs
                // with, and lifetime checking is left at the library default.
                TokenValidationParameters parameters = new TokenValidationParameters()
                {
                    RequireExpirationTime = true,
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    IssuerSigningKey = new SymmetricSecurityKey(key)
                };

                SecurityToken securityToken;
                var principal = tokenHandler.ValidateToken(token, parameters, out securityToken);

                return (principal, securityToken);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// When a claim type appears more than once, the first one wins. A missing claim gives
        /// null, not an empty string.
        /// </summary>
        private static string GetClaimOrDefault(ClaimsIdentity claimsIdentity, string claimType)
        {
            var claim = claimsIdentity.FindFirst(claimType);

            if (claim != null)
            {
                return claim.Value;
            }

            return null;
        }

        #endregion // Private functions

        #region Get Claims

        /// <summary>
        /// Returns a new list holding every claim of a validated token. An invalid or empty token
        /// gives an empty list, whereas ParseToken returns null in that case.
        /// </summary>
        public static List<Claim> GetClaims(string secret, string token)
        {
            if (string.IsNullOrWhiteSpace(secret))
                throw new ArgumentException("Missing secret");

            var claims = new List<Claim>();
            var claimsIdentity = GetClaimsIdentity(secret, token);

            if (claimsIdentity == null) return claims;

            foreach (var claim in claimsIdentity.Claims) claims.Add(claim);

            return claims;
        }

        #endregion // Get Claims

        #region Create Token

        /// <summary>
        /// Builds a user session token: one claim per user field, a creation timestamp, an
        /// authentication-method claim, one role claim per group and an optional application claim.
        /// A null user yields a token with at most the application claim and a Session whose Id is
        /// 0.
        /// </summary>
        public static Session CreateToken(string secret, User user, string application, DateTime? expiration = null)
        {
            if (string.IsNullOrWhiteSpace(secret))
                throw new ArgumentException("Missing secret");

            var created = DateTime.UtcNow;

            // FromBase64String runs outside any try, so a secret that is not Base64 throws
            // FormatException to the caller.
            var key = new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(FromBase64String(secret));

            var claims = new List<Claim>();
            if (user != null)
            {
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", user.Id.ToString()));
                // Username is not coalesced like the other fields, so a null Username makes the
                // Claim constructor throw ArgumentNullException.
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", user.Username));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname", user.FirstName ?? string.Empty));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname", user.LastName ?? string.Empty));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", user.Email ?? string.Empty));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/mobilephone", user.PhoneNumber ?? string.Empty));
                // Holds the creation time in round-trip format, the same string later set as
                // Session.Created. ParseToken reads this claim back as its expiration value.
                claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/expiration", created.ToString("o")));
                // External true writes Database and false writes AD.
                claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod", user.External ? "Database" : "AD"));

                // Null or empty Groups adds no role claims. Each group becomes its own role claim,
                // and a null entry would make the Claim constructor throw.
                if (user.Groups?.Length > 0)
                {
                    foreach (var group in user.Groups)
                    {
                        claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", group));
                    }
                }
            }

            // Whitespace-only application names are left out of the token but still copied to the
            // returned Session.
            if (!string.IsNullOrWhiteSpace(application))
            {
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system", application));
            }


            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                SigningCredentials = new SigningCredentials(key, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
            };

            // Expires is set only when a value is passed; otherwise the token's lifetime is left
            // to the handler's defaults, and ValidateToken requires one to be present.
            if (expiration.HasValue)
            {
                tokenDescriptor.Expires = expiration;
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            // CreateJwtSecurityToken builds the header and payload from the descriptor, and
            // WriteToken signs and serializes them into the compact header.payload.signature
            // string.
            var securityToken = tokenHandler.CreateJwtSecurityToken(tokenDescriptor);
            string token = tokenHandler.WriteToken(securityToken);

            // AccountType traces like this. A null user gives External null, and null != false is
            // true, so the result is Exchange. External true also gives Exchange. Only External
            // false gives AD.
            return new Session()
            {
                Token = token,
                Application = application,
                Id = user?.Id ?? 0,
                Username = user?.Username,
                FirstName = user?.FirstName,
                LastName = user?.LastName,
                Email = user?.Email,
                PhoneNumber = user?.PhoneNumber,
                Groups = user?.Groups,
                Created = created.ToString("o"),
                AccountType = user?.External != false ? AccountType.Exchange : AccountType.AD
            };
        }

        /// <summary>
        /// Builds a guid session tied to a user. It writes the same user claims as the first
        /// overload but no creation timestamp or authentication-method claim, plus a primarysid
        /// claim holding guid. Here the expiration claim holds the expiration value and is added
        /// only when one is passed and the user is not null.
        /// </summary>
        public static Session CreateToken(string secret, string guid, string application, User user, DateTime? expiration = null)
        {
            if (string.IsNullOrWhiteSpace(secret))
                throw new ArgumentException("Missing secret");

            var key = new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(FromBase64String(secret));

            var claims = new List<Claim>();
            if (user != null)
            {
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", user.Id.ToString()));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", user.Username));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname", user.FirstName ?? string.Empty));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname", user.LastName ?? string.Empty));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", user.Email ?? string.Empty));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/mobilephone", user.PhoneNumber ?? string.Empty));

                if (expiration.HasValue)
                {
                    claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/expiration", expiration.Value.ToString("o")));
                }


                if (user.Groups?.Length > 0)
                {
                    foreach (var group in user.Groups)
                    {
                        claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", group));
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(application))
            {
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system", application));
            }

            // Added even when guid is empty, while a null guid makes the Claim constructor throw.
            // ParseToken uses the presence of this claim to choose the guid branch.
            claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid", guid));

            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                SigningCredentials = new SigningCredentials(key, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
            };

            if (expiration.HasValue)
            {
                tokenDescriptor.Expires = expiration;
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            var securityToken = tokenHandler.CreateJwtSecurityToken(tokenDescriptor);
            string token = tokenHandler.WriteToken(securityToken);

            // Id, Created and AccountType are not assigned here, unlike the first overload.
            return new Session()
            {
                Type = SessionType.Other,
                Token = token,
                Application = application,
                Guid = guid,
                Username = user?.Username,
                FirstName = user?.FirstName,
                LastName = user?.LastName,
                Email = user?.Email,
                PhoneNumber = user?.PhoneNumber,
                Groups = user?.Groups
            };
        }

        /// <summary>
        /// Builds a guid session with no user. The token holds only role claims, the application
        /// claim and primarysid, and ParseToken turns it back into a Session through the guid-only
        /// constructor.
        /// </summary>
        public static Session CreateToken(string secret, string guid, string application, string[] groups = null, DateTime? expiration = null)
        {
            if (string.IsNullOrWhiteSpace(secret))
                throw new ArgumentException("Missing secret");

            var key = new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(FromBase64String(secret));

            var claims = new List<Claim>();
            // Null and empty arrays both skip role claims. The returned Session still keeps the
            // caller's groups reference, null included.
            if (groups != null && groups.Length > 0)
            {
                foreach (var group in groups)
                {
                    claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", group));
                }
            }

            if (!string.IsNullOrWhiteSpace(application))
            {
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system", application));
            }

            claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid", guid));

            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                SigningCredentials = new SigningCredentials(key, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
            };

            if (expiration.HasValue)
            {
                tokenDescriptor.Expires = expiration;
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            var securityToken = tokenHandler.CreateJwtSecurityToken(tokenDescriptor);
            string token = tokenHandler.WriteToken(securityToken);

            return new Session()
            {
                Type = SessionType.Other,
                Token = token,
                Application = application,
                Guid = guid,
                Groups = groups
            };
        }

        #endregion // Create Token

        #region Parse Token

        /// <summary>
        /// Validates the token and rebuilds a Session from its claims, returning null when
        /// validation fails. A blank secret throws ArgumentException.
        /// </summary>
        public static Session ParseToken(string secret, string token)
        {
            if (string.IsNullOrWhiteSpace(secret))
                throw new ArgumentException("Missing secret");

            var claimsIdentity = GetClaimsIdentity(secret, token);

            if (claimsIdentity == null) return null;

            var userIdClaim = claimsIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
            var guidClaim = claimsIdentity.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid");

            // Without primarysid the token must come from the user overload; a valid token lacking
            // nameidentifier or name yields a session with id 0 and no username.
            if (guidClaim == null) // Implies regular user session (not guid session)
            {
                // Int32.Parse runs outside ValidateToken's try, so a non-numeric nameidentifier
                // throws FormatException instead of returning null. Tokens built here always hold
                // user.Id.ToString().
                int id = userIdClaim != null ? Int32.Parse(userIdClaim.Value) : 0;
                string username = claimsIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value;
                string firstName = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname");
                string lastName = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname");
                string email = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress");
                string phoneNumber = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/mobilephone");
                // Role claims whose value contains a comma are dropped by GetClaimGroupsOrDefault.
                string[] groups = GetClaimGroupsOrDefault(claimsIdentity);
                string application = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system");
                // Tokens from the first CreateToken overload carry their creation time in this
                // claim, and it is passed as the last constructor argument.
                string expiration = GetClaimOrDefault(claimsIdentity, "http://schemas.microsoft.com/ws/2008/06/identity/claims/expiration");

                return new Session(id, username, token, firstName, lastName, email, phoneNumber, groups, application, expiration);
            }
            else // Guid session
            {
                string guid = guidClaim.Value;
                string[] groups = GetClaimGroupsOrDefault(claimsIdentity);
                string application = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system");

                // A nameidentifier claim means the token came from the user-and-guid overload with
                // a non-null user. Without it, only guid, application and groups are restored.
                if (userIdClaim != null)
                {
                    int id = Int32.Parse(userIdClaim.Value);
                    // There is no null-conditional here, so a token with a nameidentifier but no
                    // name claim throws NullReferenceException. Tokens from the user overloads
                    // always write both claims.
                    string username = claimsIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name").Value;
                    string firstName = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname");
                    string lastName = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname");
                    string email = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress");
                    string phoneNumber = GetClaimOrDefault(claimsIdentity, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/mobilephone");
                    // This value is set as Created below. For user-and-guid tokens it is the
                    // expiration passed in, or null when none was given.
                    string expiration = GetClaimOrDefault(claimsIdentity, "http://schemas.microsoft.com/ws/2008/06/identity/claims/expiration");

                    return new Session()
                    {
                        Id = id,
                        Username = username,
                        Application = application,
                        Email = email,
                        FirstName = firstName,
                        Groups = groups,
                        Guid = guid,
                        LastName = lastName,
                        Type = SessionType.Other,
                        PhoneNumber = phoneNumber,
                        Token = token,
                        Created = expiration
                    };
                }

                // Tokens from the guid-only CreateToken overload always end up here.
                return new Session(guid, application, groups);
            }
        }


        /// <summary>
        /// Collects every role claim value except those that contain a comma. Example: roles Admins
        /// and A,B give [Admins]. No role claims gives an empty array, never null.
        /// </summary>
        private static string[] GetClaimGroupsOrDefault(ClaimsIdentity claimsIdentity)
        {
            var groups = new List<string>();

            var claims = claimsIdentity.FindAll("http://schemas.microsoft.com/ws/2008/06/identity/claims/role");
            foreach (var claim in claims)
            {
                if (!claim.Value.Contains(","))
                {
                    groups.Add(claim.Value);
                }
            }

            return groups.ToArray();
        }

        #endregion // Parse Token

        #region IsValidToken

        /// <summary>
        /// Returns true when ParseToken returns a session. Exceptions that ParseToken lets through,
        /// such as one from a non-numeric nameidentifier, propagate instead of giving false.
        /// </summary>
        public static bool IsValidToken(string secret, string token)
        {
            if (string.IsNullOrWhiteSpace(secret))
                throw new ArgumentException("Missing secret");

            var session = ParseToken(secret, token);

            return session != null;
        }

        #endregion // IsValidToken

        #region Private functions

        /// <summary>
        /// Builds a tree from a flat list by recursion. Each call keeps the items whose ParentId
        /// equals parentId and fills their Children from the items that name them as parent.
        /// Example: passing null with item 1 (no parent) and items 2 and 3 (parent 1) gives one
        /// root, 1, with children 2 and 3. Each level rescans the whole list.
        /// </summary>
        private static List<ZALRIRO.Common.Utils.Models.Group> ParseGroups(int? parentId, List<ZALRIRO.Common.Utils.Models.Group> inputGroups)
        {
            var groups = new List<ZALRIRO.Common.Utils.Models.Group>();

            // Null input gives an empty list, not null.
            if (inputGroups == null) return groups;

            foreach (var inputGroup in inputGroups)
            {
                // Under int? equality, null matches null, so a null parentId selects root items,
                // and a null never matches a number.
                if (parentId == inputGroup.ParentId)
                {
                    // Only Id, ParentId and Key are copied. Children is filled by the recursive
                    // call on the next line.
                    var group = new ZALRIRO.Common.Utils.Models.Group()
                    {
                        Id = inputGroup.Id,
                        ParentId = inputGroup.ParentId,
                        Key = inputGroup.Key,
                    };

                    group.Children = ParseGroups(inputGroup.Id, inputGroups);

                    groups.Add(group);
                }
            }

            return groups;
        }

        #endregion // Private functions
    }
}
