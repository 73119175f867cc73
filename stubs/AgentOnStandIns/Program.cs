// Stand-in start of the agent (SQL Server can't run here): the agent's own Program.Main, with its
// data layer replaced by the in-memory SQL Server stand-in loaded from standin-data.json.
using System;
using System.IO;
using TORBETOR.CNext.Agent;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.DataLayer.StandIn;
using TORBETOR.Utility;
using Unity;

namespace AgentOnStandIns
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-data.json");
            DependencyResolver.UnityContainer.RegisterInstance(new StandInStore(dataFile));
            // Program.Main adds UnityExtension through the container, which builds this subclass.
            DependencyResolver.UnityContainer.RegisterType<UnityExtension, StandInUnityExtension>();
            typeof(UnityExtension).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        /// <summary>
        /// The agent's registrations, then the stand-in's unit of work in place of the EF one.
        /// </summary>
        private class StandInUnityExtension : UnityExtension
        {
            protected override void Initialize()
            {
                base.Initialize();
                Container.RegisterType<IUnitOfWork, StandInUnitOfWork>();
                Container.RegisterType<IUnitOfWorkFactory, StandInUnitOfWorkFactory>();
            }
        }
    }
}
