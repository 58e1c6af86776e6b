/*
 * Holds one process-wide instance that turns the current strategy into a small value snapshot and
 * raises EChanged only when that snapshot differs from the last one raised. The snapshot holds the
 * trader ID, the serialized chart content and the profile. Callers pass strategies to SetCurrent.
 * The nested StrategyCtx compares by value over its three fields, so repeated calls with the same
 * strategy, or an equal one, are filtered out.
 */
using System;
using PMAdapterInterface.portfolio;
namespace PMAdapterInterface
{
    public sealed class CurrentStrategyContext {
        public static CurrentStrategyContext Instance{
            get{return s_instance;}
        }
        /// <summary>
        /// While no handler is attached this does nothing and does not record the snapshot, so the
        /// first call after subscribing raises unless it matches a snapshot recorded earlier. A
        /// null strategy yields id 0 and null strings, which counts as a distinct value.
        /// </summary>
        public void SetCurrent(IStrategyAT _current){
            if (!ReferenceEquals(null, EChanged)){
                var ctx = new StrategyCtx(_current);
                if (!Equals(m_last_sended, ctx)){
                   m_last_sended = ctx;
                   EChanged(ctx);
                }
            }
        }
        private StrategyCtx m_last_sended;
        public event Changed EChanged;
        public sealed class StrategyCtx:IEquatable<StrategyCtx> {
            public bool Equals(StrategyCtx other){
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return id == other.id
                       && string.Equals(SerializedSymbol, other.SerializedSymbol)
                       && string.Equals(Profile, other.Profile);
            }
        
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                return obj is StrategyCtx && Equals((StrategyCtx) obj);
            }
        
            public override int GetHashCode()
            {
                // Unchecked lets the multiply-and-xor wrap on overflow instead of throwing, and
                // null strings contribute 0.
                unchecked {
                    var hashCode = id;
                    hashCode = (hashCode*397) ^ (SerializedSymbol != null ? SerializedSymbol.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (Profile != null ? Profile.GetHashCode() : 0);
                    return hashCode;
                }
            }
        
            public static bool operator ==(StrategyCtx left, StrategyCtx right){
                return Equals(left, right);
            }
        
            public static bool operator !=(StrategyCtx left, StrategyCtx right){
                return !Equals(left, right);
            }
            public StrategyCtx(IStrategyAT _strategy){
                if(_strategy==null){return;}
                id = _strategy.ELTraderID;
                Profile = _strategy.Profile;
                SerializedSymbol = _strategy.SerializedInstrumentChartContent;
            }
            public int id{ get; private set; }
            public string SerializedSymbol{ get; private set; }
            public string Profile{ get; private set; }
        }
        public delegate void Changed(StrategyCtx _new);
        private static readonly CurrentStrategyContext s_instance = new CurrentStrategyContext();
    }
}
