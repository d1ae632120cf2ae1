namespace EvroFen.Services
{
    public interface IIMAPDataService
    {
    }
}
