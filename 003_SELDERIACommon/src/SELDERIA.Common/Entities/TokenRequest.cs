/*
 * Plain data carrier of a user id, username, password and program code; no behavior.
 */
namespace SELDERIA.Common.Entities
{
    public class TokenRequest
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CodPrograma { get; set; }

    }
}
