/*
 * Account data returned by the identity endpoint, which Auth uses both to verify a token and to
 * store the signed-in user.
 */
using System.Collections.Generic;

namespace TalteNex.Basics.dtos
{
  public class IdentityDto
  {
    public int Id { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public List<string> Roles { get; set; }
  }
}
