/*
 * Holds a preferred currency chosen from a fixed list of codes, paired by index with display
 * signs, with the default kept in the registry under one key. New instances start from that saved
 * default. Setting Value checks it against the list and raises Changed only when it differs.
 * Serialization stores just the code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PMAdapterInterface.portfolio;
namespace PortfolioCommon
{
    [Serializable]
    public sealed class PrefCurrency : IPrefCurrency, ISerializable
    {
        //Все валюты, которые желательно их отобразить в нашем списке, в соответствии:
        //http://en.wikipedia.org/wiki/Currency_symbol
        [NonSerialized]
        private static readonly List<string> s_items;
        [NonSerialized]
        private static readonly List<string> s_items_sign;
        private const string DefaultCurrencyKey = "DefaultCurrency";
        static PrefCurrency()
        {
            // The two lists are parallel, with the sign for s_items[i] at s_items_sign[i], so both
            // must keep the same length and order.
            s_items = new List<string>() {"None","USD","EUR","AUD", "GBP", "NZD", "CAD", "CHF", "HKD","JPY", "NOK", "SEK","SGD", "TRY", "ZAR"};
            s_items_sign = new List<string>() {"¤", "$", "€","$", "£", "$", "C$", "Fr.", "HK$","¥", "kr", "kr", "S$", "TRY", "R"};
        }

        public static bool DefaultIsEmpty
        {
            get { return string.IsNullOrEmpty(RegistryUtils.LoadParam<string>(DefaultCurrencyKey, string.Empty)); }
        }

        public static void SaveAsDefault(string value)
        {
            RegistryUtils.SaveParam(DefaultCurrencyKey, value);
        }

        public PrefCurrency()
        {
            // The saved default goes straight to the field without the list check the setter
            // applies, and with nothing saved the value is the first entry.
            m_value = RegistryUtils.LoadParam(DefaultCurrencyKey,s_items[0]);
        }

        public IEnumerable<string> Items { get { return s_items;} }
       
        public string Value
        {
            get { return m_value; }
            set
            {
                if(!s_items.Contains(value))
                    throw new ArgumentOutOfRangeException(value, string.Format("Unknown currency string: {0}", value));
                // Assigning the same code again raises nothing.
                if (ReferenceEquals(null, m_value) || !m_value.Equals(value))
                {
                    m_value = value;
                    if (!ReferenceEquals(null, changed))
                        changed(this, EventArgs.Empty);
                }
            }

        }

 		
        public static string GetValueSign(string _val){
            // EUR is at index 2, giving €. A code not in the list makes IndexOf return -1, and the
            // indexer then throws ArgumentOutOfRangeException.
            return s_items_sign[s_items.IndexOf(_val)];
        }
        
        public string ValueSign
        {
            get { return GetValueSign(Value); }
        }
     
        private string m_value;
        [NonSerialized]
        private EventHandler changed;
        public event EventHandler Changed
        {
            add {changed += value; }
            remove {changed -= value;}
        }
        #region Serialize
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("<Value>k__BackingField",Value);
        }
        private PrefCurrency(SerializationInfo info, StreamingContext context):this()
        {
            try
            {
                // The Value setter checks the code here, so a stored code missing from the list
                // throws ArgumentOutOfRangeException. Only SerializationException is caught, so a
                // missing key keeps the default from this().
                Value = info.GetString("<Value>k__BackingField");
            }
            catch(SerializationException e){/*NOP Значение не сериализованно.  Будет замещено значением по-умолчанию*/}
        }
        #endregion Serialize
    }
}
