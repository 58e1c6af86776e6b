/*
 * Tests portfolio properties, the preferred currency, potential-loss rules, default symbol info
 * and change detection. Each test instance points RegistryUtils at its own newly named key under
 * the current user, and Dispose deletes that key and restores the path, so saved defaults such as
 * the currency cannot leak between tests. Saving is checked with a BinaryFormatter round trip
 * through memory. Older saved forms come from ISerializable classes that write themselves as the
 * current type with only the old fields. Values flattens a properties object into a fixed-order
 * array, which is compared with s_defaults or with a fresh Changed result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;
using Xunit;
using Mode = PMAdapterInterface.portfolio.PotentialLossRules.EPotLossPerCntrctMode;

#pragma warning disable 618 // SymbolInfo: kept for old workspaces

namespace PortfolioCommon.Tests
{
    public class PortfolioPropertiesTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the path before it
        /// is replaced.
        /// </summary>
        readonly string m_savedPath = RegistryUtils.RegistryPath;
        readonly Environment m_env = new Environment();

        public PortfolioPropertiesTests()
        {
            // A new GUID per instance gives every test an empty key; the "N" format is 32 hex
            // digits without hyphens.
            RegistryUtils.RegistryPath = @"Software\AlviZo\PortfolioTests\" + Guid.NewGuid().ToString("N");
        }

        public void Dispose()
        {
            // Passing false means there is no error when the test never wrote to the key.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryUtils.RegistryPath, false);
            RegistryUtils.RegistryPath = m_savedPath;
            m_env.Dispose();
        }

        /// <summary>
        /// Deserialize would start at the end of the stream without the rewind. T may differ from
        /// obj's type when obj redirects itself through SetType.
        /// </summary>
        static T RoundTrip<T>(object obj)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, obj);
            stream.Position = 0;
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        /// <summary>
        /// Moves most fields away from their defaults. It is called again wherever it is needed, so
        /// each comparison gets a separate object.
        /// </summary>
        static PortfolioProperties Changed()
        {
            var p = new PortfolioProperties { InitialCapital = 5000, PositionSize = 10, TotalPositionSize = 20, StdDevCount = 4, MinAcceptRateReturn = 5, RiskAversion = 6, InterestRate = 7 };
            p.PotentialLossPerCtrct.SetValue(Mode.Absolute, 12);
            p.MarginPerCtrct.Current = Mode.Absolute;
            p.Currency.Value = "EUR";
            return p;
        }

        /// <summary>
        /// The order is fixed: index 0 is InitialCapital and index 13 is the currency code, and the
        /// fallback test patches exactly those positions.
        /// </summary>
        static object[] Values(PortfolioProperties p)
        {
            return new object[] { p.InitialCapital, p.PositionSize, p.TotalPositionSize, p.StdDevCount, p.MinAcceptRateReturn, p.RiskAversion, p.InterestRate,
                p.PotentialLossPerCtrct.GetValue(Mode.Absolute), p.PotentialLossPerCtrct.GetValue(Mode.Relative), p.PotentialLossPerCtrct.Current,
                p.MarginPerCtrct.GetValue(Mode.Absolute), p.MarginPerCtrct.GetValue(Mode.Relative), p.MarginPerCtrct.Current, p.Currency.Value };
        }

        /// <summary>
        /// Elements are compared as boxed objects, so the types must match: StdDevCount and
        /// RiskAversion need 1u and 3u, because a boxed int 1 does not equal a boxed uint 1.
        /// </summary>
        static readonly object[] s_defaults = { 100000.0, 100.0, 100.0, 1u, 2.0, 3u, 2.0, 0.001, 5.0, Mode.Relative, 0.0, 0.0, Mode.Relative, "None" };

        // 6. Portfolio properties and currency

        [Fact]
        public void PropertiesSurviveASaveAndLoad()
        {
            var loaded = RoundTrip<PortfolioProperties>(Changed());

            Assert.Equal(Values(Changed()), Values(loaded));
            // The sign is derived from the stored code, so "EUR" must come back as "€".
            Assert.Equal("€", loaded.Currency.ValueSign);
        }

        [Fact]
        public void DefaultsAndAssignCopyIntoOwnObjects()
        {
            var p = new PortfolioProperties();
            Assert.Equal(s_defaults, Values(p));
            int changes = 0;
            ((PrefCurrency)p.Currency).Changed += (s, e) => changes++;

            var other = Changed();
            // After Assign, p still owns its own rule objects: the later change to 99 on other
            // must not appear in p, which still shows 12.
            p.Assign(other);
            other.PotentialLossPerCtrct.SetValue(Mode.Absolute, 99);

            Assert.Equal(Values(Changed()), Values(p));
            // The currency goes from "None" to "EUR" once, so exactly one Changed event is
            // expected.
            Assert.Equal(1, changes);
        }

        [Fact]
        public void OldDataWithoutCurrencyAndRatiosFallsBackToDefaults()
        {
            // This writes into the per-test key, so old data without a currency loads as "GBP"
            // instead of "None".
            PrefCurrency.SaveAsDefault("GBP");

            var loaded = RoundTrip<PortfolioProperties>(new OldProperties());

            // Cloning keeps s_defaults intact. The saved position sizes of 100 match the defaults.
            // Only the capital (777) and the currency (GBP) differ, and the saved StdDevCount of 9
            // is dropped.
            var expected = (object[])s_defaults.Clone();
            expected[0] = 777.0;
            expected[13] = "GBP";
            Assert.Equal(expected, Values(loaded));
        }

        [Fact]
        public void PrefCurrencyTakesOnlyListedCodesAndRaisesOncePerChange()
        {
            var cur = new PrefCurrency();
            int changes = 0;
            cur.Changed += (s, e) => changes++;

            cur.Value = "JPY";
            cur.Value = "JPY";
            // A code outside Items throws and leaves the previous value in place.
            Assert.Throws<ArgumentOutOfRangeException>(() => cur.Value = "XYZ");

            Assert.Equal("JPY", cur.Value);
            // Assigning "JPY" a second time raises nothing, so the count stays at 1.
            Assert.Equal(1, changes);
            // This pins both the order and the count of the 15 entries in Items.
            Assert.Equal(new[] { "¤", "$", "€", "$", "£", "$", "C$", "Fr.", "HK$", "¥", "kr", "kr", "S$", "TRY", "R" },
                cur.Items.Select(IPrefCurrencyExt.ValueSign));
        }

        [Fact]
        public void NewCurrencyStartsFromTheSavedDefault()
        {
            // The per-test key is fresh, so no default exists yet.
            Assert.True(PrefCurrency.DefaultIsEmpty);
            Assert.Equal("None", new PrefCurrency().Value);

            PrefCurrency.SaveAsDefault("CHF");

            Assert.False(PrefCurrency.DefaultIsEmpty);
            Assert.Equal("CHF", new PrefCurrency().Value);
        }

        [Fact]
        public void PotentialLossRulesKeepOneValuePerMode()
        {
            var rules = new PotentialLossRules();
            rules.SetValue(Mode.Absolute, 1.5);
            rules.SetValue(Mode.Relative, 2.5);

            Assert.Equal(1.5, rules.GetValue(Mode.Absolute));
            Assert.Equal(2.5, rules.GetValue(Mode.Relative));
        }

        // Properties as saved before the currency and the ratio coefficients were added.
        [Serializable]
        class OldProperties : ISerializable
        {
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.SetType(typeof(PortfolioProperties));
                var p = new PortfolioProperties();
                info.AddValue("m_marginPerCtrct", p.MarginPerCtrct);
                info.AddValue("m_potentialLossPerCtrct", p.PotentialLossPerCtrct);
                info.AddValue("m_total_position_size", 100.0);
                info.AddValue("m_position_size", 100.0);
                info.AddValue("m_initial_capital", 777.0);
                info.AddValue("m_StdDevCount", 9u);   // only some of the ratios: all four fall back
            }
        }

        // 7. Default symbol info

        [Fact]
        public void ReplacedDefaultsRaiseTheChangeLater()
        {
            var info = new DefaultSymbolInfo(m_env, "Feed");
            int changes = 0;
            m_env.ChangesNotifier.Subscribe(ChangesCategory.DefaultSymbolInfoChange, d => changes++);

            info.Defaults = new Instrument("AAPL", "Feed");
            info.Defaults = new Instrument("AAPL", "Feed");
            // Nothing is counted until pending messages are pumped, and the two equal assignments
            // then give a single change.
            Assert.Equal(0, changes);
            Pump.Messages();

            Assert.Equal(1, changes);
            Assert.Equal("AAPL", info.Defaults.Name);
        }

        [Fact]
        public void DefaultsSurviveASaveAndOldSymbolInfoStillLoads()
        {
            var info = new DefaultSymbolInfo(m_env, "Feed");
            info.Defaults = new Instrument("ES", "Feed") { Exchange = "CME", SessionName = "Day", Margin = 5 };

            Assert.Equal(info.Defaults, RoundTrip<DefaultSymbolInfo>(info).Defaults);

            // An old m_data SymbolInfo is converted into an Instrument on load. Its name, feed and
            // exchange carry over, and the session comes back as "24 Hour".
            var old = RoundTrip<DefaultSymbolInfo>(new OldDefaultSymbolInfo()).Defaults;
            Assert.Equal(new object[] { "MSFT", "Feed", "NASDAQ", "24 Hour" }, new object[] { old.Name, old.DataFeed, old.Exchange, old.SessionName });
        }

        [Serializable]
        class OldDefaultSymbolInfo : ISerializable
        {
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.SetType(typeof(DefaultSymbolInfo));
                info.AddValue("m_data", new SymbolInfo("MSFT", "Feed", "NASDAQ", 2, new SymbolInfo.Resolution(4, 1), 201, 1, ""));
            }
        }

        // 8. Change detection

        [Fact]
        public void ComparatorSeesAChangeOnlyAfterTheObjectChanges()
        {
            var p = new PortfolioProperties();
            var comparator = new ObjectsThroughSerializeComparator(p);
            // Changed is false right after construction. It turns true once a nested field, here
            // the mode inside PotentialLossPerCtrct, is edited, so nested objects count as part of
            // the state.
            Assert.False(comparator.Changed);

            p.PotentialLossPerCtrct.Current = Mode.Absolute;

            Assert.True(comparator.Changed);
        }
    }
}
