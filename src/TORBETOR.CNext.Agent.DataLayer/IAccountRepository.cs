namespace TORBETOR.CNext.Agent.DataLayer
{
    using TORBETOR.CNext.Agent.Domain;
    using TORBETOR.Utility.Datalayer;

    /// <summary>
    /// Accounts keyed by their cloud id.
    /// </summary>
    public interface IAccountRepository : IBaseRepository<Account, string>
    {
    }
}
