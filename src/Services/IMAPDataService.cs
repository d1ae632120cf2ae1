/*
 * Implements IIMAPDataService with only a parameterless constructor and no other members.
 */
namespace EvroFen.Services
{
    public class  IMAPDataService : IIMAPDataService
    {
        public IMAPDataService() { }
        
    }
}
