/*
 * Configures EF migrations for CNextAgentDbContext and, after each update, seeds parameter and
 * requirement data.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<CNextAgentDbContext>
    {
        public Configuration()
        {
            // With automatic migrations off, model changes reach the database only through
            // migration classes such as those here.
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(CNextAgentDbContext context)
        {
            SeedParameters.DeleteExistingParameters(context);
            SeedParameters.InsertParametersIfNotExists(context);
            SeedParameters.UpdateExistingParameters(context);
            TORBETORRequirements.Apply(context);
        }
    }
}
