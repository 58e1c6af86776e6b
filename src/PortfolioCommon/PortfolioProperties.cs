/*
 * Holds portfolio-level settings: position sizes, initial capital, the coefficients used for risk
 * and return ratios, the preferred currency, and two per-contract rule sets for margin and
 * potential loss. The default constructor fills in defaults through MakeDefault, and Assign copies
 * another instance into this one. Custom serialization writes every field under its field name.
 * When reading, it falls back to defaults if the currency or the ratio coefficients are missing.
 */
using System;
using System.Runtime.Serialization;
using PMAdapterInterface.portfolio;
namespace PortfolioCommon {
	[Serializable]
	public class PortfolioProperties:IPortfolioProperties, ISerializable {
		private double m_total_position_size = 0;
		private double m_position_size = 0;
		private double m_initial_capital = 0;
		private uint m_StdDevCount = 0;
		private double m_MinAcceptRateReturn = 0;
		private uint m_RiskAversion = 0;
		private double m_InterestRate = 0;
		private PrefCurrency m_pref_cur;
		private PotentialLossRules	m_marginPerCtrct = new PotentialLossRules();
		private PotentialLossRules	m_potentialLossPerCtrct = new PotentialLossRules();
		#region ctor
		public PortfolioProperties()	{
			MakeDefault();
		}
		#endregion ctor

		/// <summary>
		/// Kept separate so deserialization can reset just these four when they are absent from the
		/// stream.
		/// </summary>
		private void MakeDefaultRatiosCoeff() {
			m_StdDevCount = 1;
			m_MinAcceptRateReturn = 2;
			m_RiskAversion = 3;
			m_InterestRate = 2;
		}
		public void MakeDefault() {
			m_total_position_size = 100;
			m_position_size = 100;
			m_initial_capital = 100000;
			MakeDefaultRatiosCoeff();
			// Both rule sets keep a value per mode, and Relative is selected in each. Margin
			// defaults to 0 in both modes; potential loss defaults to 0.001 absolute and 5
			// relative.
			m_marginPerCtrct.SetValue(PotentialLossRules.EPotLossPerCntrctMode.Absolute, 0);
			m_marginPerCtrct.SetValue(PotentialLossRules.EPotLossPerCntrctMode.Relative, 0);
			m_marginPerCtrct.Current =  PotentialLossRules.EPotLossPerCntrctMode.Relative;
			
			m_potentialLossPerCtrct.SetValue(PotentialLossRules.EPotLossPerCntrctMode.Absolute, 0.001);
			m_potentialLossPerCtrct.SetValue(PotentialLossRules.EPotLossPerCntrctMode.Relative, 5);
			m_potentialLossPerCtrct.Current = PotentialLossRules.EPotLossPerCntrctMode.Relative;
			
			// The new PrefCurrency picks up the registry default currency, or the first list entry
			// when none is saved.
			m_pref_cur = new PrefCurrency();
		}
		public void Assign(PortfolioProperties _other) {
			// The rule sets are passed to Assign on this instance's own objects rather than
			// sharing _other's references.
			m_marginPerCtrct.Assign(_other.m_marginPerCtrct);
			m_potentialLossPerCtrct.Assign(_other.m_potentialLossPerCtrct);
			m_total_position_size = _other.m_total_position_size;
			m_position_size = _other.m_position_size;
			m_initial_capital = _other.m_initial_capital;
			m_StdDevCount = _other.m_StdDevCount;
			m_RiskAversion = _other.m_RiskAversion;
			m_InterestRate = _other.m_InterestRate;
			m_MinAcceptRateReturn = _other.m_MinAcceptRateReturn;
			// Setting Currency.Value raises its Changed event if the value differs, and throws if
			// _other's currency is not in the known list.
			Currency.Value = _other.Currency.Value;
		}

		public double TotalPositionSize {
			get { return m_total_position_size; }
			set { m_total_position_size = value; }
		}

		public double PositionSize {
			get { return m_position_size;}
			set { m_position_size = value; }
		}

		public double InitialCapital {
			get { return m_initial_capital;}
			set { m_initial_capital = value; }
		}

		public uint StdDevCount {
			get { return m_StdDevCount; }
			set { m_StdDevCount = value; }
		}

		public double MinAcceptRateReturn { get { return m_MinAcceptRateReturn; } set{ m_MinAcceptRateReturn = value; } }
		public uint RiskAversion { get { return m_RiskAversion; } set { m_RiskAversion = value; } }
		public double InterestRate { get { return m_InterestRate; } set { m_InterestRate = value; } }

		public PotentialLossRules PotentialLossPerCtrct{
			get { return m_potentialLossPerCtrct; }
			set { m_potentialLossPerCtrct = value; }
		}
		public PotentialLossRules MarginPerCtrct{
			get { return m_marginPerCtrct; }
			set { m_marginPerCtrct = value; }
		}
		public IPrefCurrency Currency {
		    // Creates a currency on first read if the field is null.
		    get { return m_pref_cur ?? (m_pref_cur = new PrefCurrency());}
		}
		#region Serialize
		/// <summary>
		/// this() runs MakeDefault first, so every field already holds a default and m_pref_cur is
		/// non-null for its GetType call below; stored values then overwrite those defaults.
		/// </summary>
		public PortfolioProperties(SerializationInfo info, StreamingContext context):this(){
			m_marginPerCtrct = (PotentialLossRules)info.GetValue("m_marginPerCtrct", m_marginPerCtrct.GetType());
			m_potentialLossPerCtrct = (PotentialLossRules)info.GetValue("m_potentialLossPerCtrct", m_potentialLossPerCtrct.GetType());
			m_total_position_size = (double)info.GetValue("m_total_position_size", m_total_position_size.GetType());
			m_position_size = (double)info.GetValue("m_position_size", m_position_size.GetType());
			m_initial_capital = (double)info.GetValue("m_initial_capital", m_initial_capital.GetType());
			// A stream without m_pref_cur gets a fresh PrefCurrency, that is, the registry
			// default.
			try {
				m_pref_cur = (PrefCurrency)info.GetValue("m_pref_cur", m_pref_cur.GetType());
				} catch (SerializationException exc) {
				m_pref_cur = new PrefCurrency();
			}
		    // The four ratio coefficients are read as a group: if any is missing,
		    // MakeDefaultRatiosCoeff resets all four, including any read before the failure.
		    try{
                   m_StdDevCount = (uint)info.GetValue("m_StdDevCount",m_StdDevCount.GetType());
                   m_MinAcceptRateReturn = (double)info.GetValue("m_MinAcceptRateReturn",m_MinAcceptRateReturn.GetType());
                   m_RiskAversion = (uint) info.GetValue("m_RiskAversion",m_RiskAversion.GetType());
                   m_InterestRate=(double)info.GetValue("m_InterestRate",m_InterestRate.GetType());
		    }catch(SerializationException e){
		        MakeDefaultRatiosCoeff();
		    }
		}
		/// <summary>
		/// Keys are the field names and must match the ones read in the deserialization
		/// constructor.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("m_marginPerCtrct", m_marginPerCtrct, m_marginPerCtrct.GetType());
			info.AddValue("m_potentialLossPerCtrct",m_potentialLossPerCtrct, m_potentialLossPerCtrct.GetType());
			info.AddValue("m_total_position_size",m_total_position_size, m_total_position_size.GetType());
			info.AddValue("m_position_size",m_position_size, m_position_size.GetType());
			info.AddValue("m_initial_capital",m_initial_capital, m_initial_capital.GetType());
			info.AddValue("m_pref_cur",m_pref_cur, m_pref_cur.GetType());
		    info.AddValue("m_StdDevCount",m_StdDevCount, m_StdDevCount.GetType());
		    info.AddValue("m_MinAcceptRateReturn",m_MinAcceptRateReturn, m_MinAcceptRateReturn.GetType());
		    info.AddValue("m_RiskAversion",m_RiskAversion, m_RiskAversion.GetType());
		    info.AddValue("m_InterestRate",m_InterestRate, m_InterestRate.GetType());
		}
		#endregion Serialize
	}
}
