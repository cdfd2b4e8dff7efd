/*
 * Outcome of a mail send, with Success stored as 1 and Failed as 2.
 */
namespace DaldaVio
{
   public  enum EmailStatus
    {
        Success = 1,
        Failed =2,
       
    }
}
