/*
 * Builds one event generator for every EventsID value at construction, all sharing a single queue
 * object, and returns them by ID; disposing the factory disposes that shared queue once.
 */
using System;
using System.Collections.Generic;
using PMAdapterInterface.environment;
using TSSupport.ActiveObject;

namespace PortfolioCommon
{
    public class EventsGeneratorsFactoryBase : IEventsGeneratorsFactory, IDisposable
    {
        private readonly Dictionary<EventsID, EventGenerator> eventGenerators = new Dictionary<EventsID, EventGenerator>();
        private readonly ActiveObject eventQueue = new ActiveObjectOnWindowMessages(true);

        public EventsGeneratorsFactoryBase()
        {
            foreach (var e in Enum.GetValues(typeof(EventsID)))
                eventGenerators.Add((EventsID)e, new EventGenerator(eventQueue));
        }

        #region IEventsGeneratorsFactory Members

        public IEventGenerator GetGenerator(EventsID ID)
        {
            // Every defined EventsID is present from construction; an ID outside the enum throws
            // KeyNotFoundException from the dictionary indexer.
            return eventGenerators[ID];
        }
        #endregion

        private volatile bool disposed;

        public virtual void Dispose()
        {
            // Dispose can be called many times.
            if (disposed)
                return;

            // Mark that dispose has been called.
            disposed = true;
            eventQueue.Dispose();
        }
    }
}
