/*
 * Account state, running from Pending as 0 to Locked as 3.
 */
namespace DaldaVio
{
   public  enum UserStatus
    {
        Pending = 0,
        Active = 1,
        InActive = 2,
       
        Locked = 3
    }
}
