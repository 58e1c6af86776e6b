using System.Collections.Generic;
using PMAdapterInterface.environment;
using Xunit;

namespace PortfolioCommon.Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public void SelectedStrategyReachesSelectionSubscriber()
        {
            var env = new Environment();
            var events = new List<object>();
            env.DataMediator.Subscribe(ChangesCategory.CurrentSelectionChange, events.Add);

            env.DataMediator.SelectStrategy(1);

            Assert.Single(events);
            Assert.Equal(1, env.CurrentStrategies.Count);
            Assert.Equal(1, env.CurrentStrategies[0]);
            env.Dispose();
        }
    }
}
