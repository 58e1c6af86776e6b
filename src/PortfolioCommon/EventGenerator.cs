/*
 * Raises Changes with the given data either directly on the caller's thread or, through
 * GenerateAsync, later on the supplied event queue.
 */
using PMAdapterInterface.environment;
using TSSupport.ActiveObject;
namespace PortfolioCommon {
	class EventGenerator :IEventGenerator {
		private readonly ActiveObject eventQueue;
		public event ChangesHandler Changes;

		public EventGenerator(ActiveObject _eventQueue) {
			eventQueue = _eventQueue;
		}

		public void Generate(object data) {
			if (Changes != null) Changes(data);
		}

		public void GenerateAsync(object data) {
			eventQueue.DoAsync(() => Generate(data));
		}
	}
}
