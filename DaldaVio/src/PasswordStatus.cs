/*
 * Password state, with Active stored as 1 and InActive as 0.
 */
namespace DaldaVio
{
   public enum PasswordStatus
    {
        Active = 1,
        InActive = 0
    }
}
