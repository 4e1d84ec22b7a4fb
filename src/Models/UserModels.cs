/*
 * Request and response shapes for login: LoginUser is serialized to JSON and posted, and
 * ReturnLoginUser receives the reply, whose LoginStatus Login compares with "Success".
 */
using System;

namespace ralmemex.Models
{
    public class LoginUser
    {
        public string? UserName { get; set; }
        public string? Password { get; set; }
    }
    public class JWT
    {
        public string? Token { get; set; }
        public DateTime Expiration { get; set; }
    }
    public class ReturnLoginUser
    {
        public string? UserName { get; set; }
        public string? UserId { get; set; }
        public string? LoginStatus { get; set; }
    }
}
