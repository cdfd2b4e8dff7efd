/*
 * Presence of a user, with OnLine stored as 1 and OffLine as 2.
 */
namespace DaldaVio
{
   public enum UserCurrentStatus
    {
        OnLine = 1,
        OffLine =2,
       
    }
}
