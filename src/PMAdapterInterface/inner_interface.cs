/*
 * Defines four change kinds and a generic record describing one change within a strategy.
 */
namespace PMAdapterInterface {
    public enum ChangeType { Insert, Delete, Change, Move }

    interface IChangeInfo<T> {
        ChangeType ChangeType { get; }
        int StrategyId { get; }
        T First { get; }
        T Second { get; }
        T LowerMoveBound { get; }
    }
}
