/*
 * Routes the Changes event of each listed generator to on_event, which passes the same data to
 * high-priority subscribers first and then to ordinary ones.
 */
using System.Windows.Forms;
using PMAdapterInterface.environment;

namespace PortfolioCommon
{
    class ConcreteCategory
    {
        public event ChangesHandler subsc_high_priority;
        public event ChangesHandler subsc;

        public ConcreteCategory(IEventsGeneratorsFactory _sources, params EventsID[] arg)
        {            
            Register(_sources, arg);
        }

        public void Register(IEventsGeneratorsFactory _sources, params EventsID[] arg)
        {
            foreach (EventsID evtID in arg)
            {
                // Each call adds the handler again, so registering one ID twice would make this
                // category fire twice per change.
                _sources.GetGenerator(evtID).Changes += new ChangesHandler(on_event);
            }
        }

        private void on_event(object data)
        {
            // Both events are null-checked because a category may have no subscribers yet.
            if(subsc_high_priority != null)
                subsc_high_priority(data);

            if (subsc != null)
                subsc(data);
        }
    }
}
