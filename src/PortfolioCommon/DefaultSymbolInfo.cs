/*
 * Holds the default Instrument for new symbols and announces replacements through the
 * environment's DefaultSymbolInfoChange generator. Only the Instrument is serialized; the
 * generator is not, so a deserialized instance never raises the event.
 */
using System;
using System.Runtime.Serialization;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;

namespace PortfolioCommon {
    [Serializable]
    public class DefaultSymbolInfo : IDefaultSymbolsInfo, IDisposable, ISerializable{
        [NonSerialized]
        IEventGenerator m_change;

        public DefaultSymbolInfo(IEnvironment _environment) : this(_environment, "") {
        }

        /// <summary>
        /// Reads the Instrument under "data"; if that key is absent, it reads a SymbolInfo stored
        /// under "m_data" and wraps it in a new Instrument.
        /// </summary>
        protected DefaultSymbolInfo(SerializationInfo info, StreamingContext context) {
            try{
                m_data = (Instrument)info.GetValue("data", typeof(Instrument));
            }
            catch (SerializationException){
                m_data = new Instrument((SymbolInfo)info.GetValue("m_data", typeof(SymbolInfo)));
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("data", m_data);
        }

        /// <summary>
        /// Builds a blank Instrument that carries only the given data feed, with one-minute
        /// resolution and market time zone.
        /// </summary>
        public DefaultSymbolInfo(IEnvironment _environment, string _data_feed):
            this(_environment,
            new Instrument(String.Empty, _data_feed, String.Empty, PowerLanguage.ESymbolCategory.unknow, new PowerLanguage.Resolution(PowerLanguage.EResolution.Minute, 1), String.Empty, String.Empty, 
            DateTime.MinValue, PowerLanguage.RequestTimeZone.MarketTime, PowerLanguage.RequestQuoteField.Market, String.Empty, 0.0, PowerLanguage.OptionType.unknow,
            PowerLanguage.BuildVolumeOn.unknow, 0.0, 100.0, 1.0, 1.0, false, true, 0, null, null)){
        }

        public DefaultSymbolInfo(IEnvironment _environment, Instrument _data) {
            m_change = _environment.EventsGenerators.GetGenerator(EventsID.DefaultSymbolInfoChange);
            m_data = _data;
        }

        public void ResetSessionType() { m_data.SessionName = ""; }

        public Instrument Defaults {
            get { return m_data; }
            set {
                Instrument old = m_data;
                m_data = value;
                // Raises asynchronously only when the new value differs by != and a generator is
                // present; Dispose and deserialization leave the generator null.
                if (old != value && !ReferenceEquals(null, m_change))
                    m_change.GenerateAsync(null);
            }
        }

        /// <summary>
        /// Copies the other instance's Instrument without raising the change event.
        /// </summary>
        public void Assign(DefaultSymbolInfo _other) { m_data = _other.Defaults; }

        Instrument m_data;

        public void Dispose() {
            m_change = null;
        }
    }
}
