/*
 * Builds the cells of a grid that tracks live strategy performance, one column per
 * ePerformanceDataType value. ValueObj maps a column type and a strategy to an IValueObj whose
 * getter lambda re-reads the strategy each time it is called, so text and colors reflect current
 * data when read. Styled text cells take their colors from named GridSettings entries, and button
 * cells route clicks back to the strategy's control. Row owns one such object per column and
 * defers refreshes while hidden: UpdateValues(false) only marks it dirty, and EnsureUpdated or a
 * visible update pushes every cell's value at once. CreateCell must run on an object before
 * UpdateCellValue, since updates write through the stored cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using SourceGrid.Cells;
using PMAdapterInterface.portfolio;
using PortfolioCommon.Properties;
using SimplesNet;
using SimplesNet.GridUISettings;
using PortfolioCommon.dialogs;
using DrawingColorHelper = SimplesNet.DrawingColorHelper;
using PortfolioCommon;

namespace PortfolioCommon
{
	public static class RTProgress
	{
		/// <summary>
		/// Only the instrument column has a header image; every other type yields null, so callers
		/// must handle a missing image.
		/// </summary>
		public static Image ImageForColumn(this ePerformanceDataType _d)
		{
			switch (_d)
			{
				case ePerformanceDataType.eInstrument:
					return Properties.ResourceImagesManager.symbol;
			}
			return null;
		}
		/// <summary>
		/// Column order for the grid; StrategyData passes this array to each Row as its column list
		/// and uses its length as the column count.
		/// </summary>
		public static ePerformanceDataType[] RT_Types =
				{
					ePerformanceDataType.eInstrument,
					ePerformanceDataType.ePosition,
					ePerformanceDataType.eOPnL,
					ePerformanceDataType.eNetProfit,
					ePerformanceDataType.eRisk,
					ePerformanceDataType.eEquity,
					ePerformanceDataType.eMessage,
					ePerformanceDataType.ePaused,
					ePerformanceDataType.eClose
				};

		/// <summary>
		/// Column set returned by StrategyDataAT; it lists the same nine types in the same order as
		/// RT_Types.
		/// </summary>
		public static ePerformanceDataType[] AT_Types =
				{
					ePerformanceDataType.eInstrument,
					ePerformanceDataType.ePosition,
					ePerformanceDataType.eOPnL,
					ePerformanceDataType.eNetProfit,
					ePerformanceDataType.eRisk,
					ePerformanceDataType.eEquity,
					ePerformanceDataType.eMessage,
					ePerformanceDataType.ePaused,
					ePerformanceDataType.eClose
				};


		/// <summary>
		/// Maps a column type to its localized header text; any value outside the nine enum members
		/// throws, so a new enum member needs a case here and in ValueObj.
		/// </summary>
		public static string ColCaption(this ePerformanceDataType type)
		{
			switch (type)
			{
				case ePerformanceDataType.eInstrument:
					return Resources.RTProgress_ColCaption_Instrument;
				case ePerformanceDataType.ePosition:
					return Resources.RTProgress_ColCaption_Position;
				case ePerformanceDataType.eOPnL:
					return Resources.RTProgress_ColCaption_Open_P_L;
				case ePerformanceDataType.eNetProfit:
					return Resources.RTProgress_ColCaption_Net_Profit;
				case ePerformanceDataType.eRisk:
					return Resources.RTProgress_ColCaption_Risk_Capital;
				case ePerformanceDataType.eEquity:
					return Resources.RTProgress_ColCaption_Equity;
				case ePerformanceDataType.eMessage:
					return Resources.RTProgress_ColCaption_Custom_Text;
				case ePerformanceDataType.ePaused:
					return Resources.RTProgress_ColCaption_Pause_Resume;
				case ePerformanceDataType.eClose:
					return Resources.RTProgress_ColToolTip_Close_Position;
				default:
					throw new ArgumentOutOfRangeException("type");
			}
		}

		#region IValueObj

		/// <summary>
		/// Contract between a grid column and a strategy value: CreateCell builds the grid cell
		/// once, UpdateCellValue pushes the current value into it, and GetValue reads the value
		/// without touching the cell.
		/// </summary>
		internal interface IValueObj
		{
			Cell CreateCell(GridControls grid);
			void UpdateCellValue();
			object GetValue();
		}

		/// <summary>
		/// Parameterless getter that value objects call on every read rather than caching its
		/// result.
		/// </summary>
		internal delegate T TValueGetter<T>();

		/// <summary>
		/// Base value holder that stores only the getter, so GetValue, Value and ToString each
		/// evaluate it afresh and never hold an old copy.
		/// </summary>
		internal class TValueObj<TValue> : IValueObj
		{
			protected Cell m_Cell;
			private readonly TValueGetter<TValue> m_getter;

			public TValueObj(TValueGetter<TValue> getter)
			{
				m_getter = getter;
			}

			public virtual object GetValue()
			{
				return m_getter();
			}

			protected TValue Value
			{
				get { return m_getter(); }
			}

			/// <summary>
			/// Keeps the created cell in m_Cell, which UpdateCellValue later writes; overrides must
			/// set m_Cell as well.
			/// </summary>
			public virtual Cell CreateCell(GridControls grid)
			{
				m_Cell = grid.CreateTextCell(this);
				return m_Cell;
			}

			/// <summary>
			/// Assigns the object itself rather than a computed value, so the cell refers to the
			/// live object; this requires CreateCell first, since m_Cell is only set there.
			/// </summary>
			public virtual void UpdateCellValue()
			{
				m_Cell.Value = this;
			}
			public override string ToString()
			{
				return Value.ToString();
			}
		}

		#region TBaseCellStyle class

		/// <summary>
		/// Colors a styled cell exposes; each implementation picks them from GridSettings according
		/// to its current value.
		/// </summary>
		internal interface ICellStyle
		{
			GridSettingsRegistry GridSettings { get;}
			Color BGColor();
			Color FGColor();
		}


		/// <summary>
		/// Common base for colored text columns: it stores the settings registry and creates a
		/// color text cell instead of a plain one, leaving the color choice to subclasses.
		/// </summary>
		private abstract class BaseCellStyle<TValue> : TValueObj<TValue>, ICellStyle
		{
			public GridSettingsRegistry GridSettings { get; private set; }

			public BaseCellStyle(TValueGetter<TValue> getter, GridSettingsRegistry gridSettings)
				: base(getter)
			{
				GridSettings = gridSettings;
			}

			public override Cell CreateCell(GridControls grid)
			{
				return m_Cell = grid.CreateColorTextCell(this);
			}

			public abstract Color BGColor();
			public abstract Color FGColor();
		}

		#endregion

		/// <summary>
		/// Instrument name column with fixed colors from the Instrument settings entry, whatever
		/// the value.
		/// </summary>
		private class InstrumentObj : BaseCellStyle<string>
		{
			public InstrumentObj(TValueGetter<string> getter, GridSettingsRegistry gridSettings)
				: base(getter, gridSettings)
			{
			}
			public override Color BGColor()
			{
				return DrawingColorHelper.IntToColor(GridSettings["Instrument"].Background, AlphaType.Skip);
			}

			public override Color FGColor()
			{
				return DrawingColorHelper.IntToColor(GridSettings["Instrument"].Foreground, AlphaType.Skip);
			}
		}

		/// <summary>
		/// Status text column, colored from the CustomText settings entry.
		/// </summary>
		private class CustomTextObj : BaseCellStyle<string>
		{
			public CustomTextObj(TValueGetter<string> getter, GridSettingsRegistry gridSettings)
				: base(getter, gridSettings)
			{
			}

			public override Color BGColor()
			{
				return DrawingColorHelper.IntToColor(GridSettings["CustomText"].Background, AlphaType.Skip);
			}

			public override Color FGColor()
			{
				return DrawingColorHelper.IntToColor(GridSettings["CustomText"].Foreground, AlphaType.Skip);
			}
		}

		/// <summary>
		/// Position column: positive means long, negative short, zero flat, and both the text and
		/// the colors follow that three-way split.
		/// </summary>
		private class PositionObj : BaseCellStyle<int>
		{
			public PositionObj(IStrategyAT strategy, GridSettingsRegistry gridSettings)
				: base(() => strategy.BackTestPerformance.Position, gridSettings)
			{
			}

			/// <summary>
			/// For example 3 gives "+3", -2 gives "-2" with the minus from normal formatting, and 0
			/// gives the localized flat text instead of a number.
			/// </summary>
			public override string ToString()
			{
				if (Value > 0)
					return "+" + Value.ToString(CultureInfo.CurrentUICulture);
				if (Value < 0)
					return Value.ToString(CultureInfo.CurrentUICulture);
				return Resources.PositionObj_ToString_Flat;
			}

			public override Color BGColor()
			{
				if (Value > 0)
					return DrawingColorHelper.IntToColor(GridSettings["LongPosition"].Background, AlphaType.Skip);
				if (Value < 0)
					return DrawingColorHelper.IntToColor(GridSettings["ShortPosition"].Background, AlphaType.Skip);
				return DrawingColorHelper.IntToColor(GridSettings["FlatPosition"].Background, AlphaType.Skip);
			}

			public override Color FGColor()
			{
				if (Value > 0)
					return DrawingColorHelper.IntToColor(GridSettings["LongPosition"].Foreground, AlphaType.Skip);
				if (Value < 0)
					return DrawingColorHelper.IntToColor(GridSettings["ShortPosition"].Foreground, AlphaType.Skip);
				return DrawingColorHelper.IntToColor(GridSettings["FlatPosition"].Foreground, AlphaType.Skip);
			}
		}

		#region ButtonObj
		/// <summary>
		/// Base for clickable columns; the bool getter supplies state, while m_btn, m_img and
		/// m_tool_tip_text are used when the cell is created.
		/// </summary>
		private abstract class ButtonObj : TValueObj<bool>
		{
			protected Button m_btn;
			protected readonly IStrategyAT m_at;
			protected Image m_img;
			protected string m_tool_tip_text;

			protected ButtonObj(IStrategyAT strategy, TValueGetter<bool> getter)
				: base(getter)
			{
				m_at = strategy;
			}

			/// <summary>
			/// Builds the button with the shared centered view, wires the click controller, and
			/// then calls the virtual UpdateCellValue so the subclass sets its image or enabled
			/// state before the cell is returned.
			/// </summary>
			public override Cell CreateCell(GridControls grid)
			{
				m_btn = new Button("")
							{
								Image = m_img,
								ToolTipText = m_tool_tip_text,
								View = Default
							};
				m_btn.AddController(new ButtonController(this));
				m_Cell = m_btn;
				UpdateCellValue();
				return m_Cell;
			}

			protected abstract void BtnOnClick(object sender, EventArgs eventArgs);

			/// <summary>
			/// One view shared by every button cell, centering both image and text.
			/// </summary>
			private static readonly SourceGrid.Cells.Views.Button Default = new SourceGrid.Cells.Views.Button()
				{
					ImageAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter,
					TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter
				};

			/// <summary>
			/// Bridges the grid's Executed event to the owning object's BtnOnClick, so each button
			/// calls back into its own strategy.
			/// </summary>
			private class ButtonController : SourceGrid.Cells.Controllers.Button
			{
				private readonly ButtonObj m_buttonObj;

				public ButtonController(ButtonObj buttonObj)
				{
					m_buttonObj = buttonObj;
					Executed += (sender, args) => m_buttonObj.BtnOnClick(sender, args);
				}
			}


			/// <summary>
			/// Buttons show no text; returning empty keeps the cell from printing the bool value.
			/// </summary>
			public override string ToString()
			{
				return string.Empty;
			}

			/// <summary>
			/// Reads and writes the grid button directly, so it only works after CreateCell has
			/// created m_btn.
			/// </summary>
			public bool Enabled
			{
				get { return m_btn.Enabled; }
				set { m_btn.Enabled = value; }
			}
		}
		/// <summary>
		/// Toggle button for the strategy's Pause flag; its image shows the action a click will
		/// take.
		/// </summary>
		private class PauseResumeObj : ButtonObj
		{
			public PauseResumeObj(IStrategyAT strategy)
				: base(strategy, () => strategy.Control.Pause)
			{
			}

			/// <summary>
			/// Flips Pause, then reads Value again through the getter so the image matches the new
			/// state: after pausing, Value is true and the Resume image appears.
			/// </summary>
			protected override void BtnOnClick(object sender, EventArgs eventArgs)
			{
				m_at.Control.Pause = !m_at.Control.Pause;
				m_btn.Image = Value
					? Properties.ResourceImagesManager.Resume
					: Properties.ResourceImagesManager.Pause;
			}

			public override void UpdateCellValue()
			{
				m_btn.Image = Value
					? Properties.ResourceImagesManager.Resume
					: Properties.ResourceImagesManager.Pause;
				base.UpdateCellValue();
			}
		}

		/// <summary>
		/// Button that asks the strategy to close its position.
		/// </summary>
		private class ClosePositionObj : ButtonObj
		{
			public ClosePositionObj(IStrategyAT strategy)
				: base(strategy, () => strategy.Control.Pause)
			{
			}

			/// <summary>
			/// Disables itself right after the request so it stays unclickable until an update sees
			/// a nonzero position.
			/// </summary>
			protected override void BtnOnClick(object sender, EventArgs eventArgs)
			{
				m_at.Control.ClosePosition();
				Enabled = false;
			}

			/// <summary>
			/// Enabled only while there is a position to close; for example position 0 disables it
			/// and position -5 enables it.
			/// </summary>
			public override void UpdateCellValue()
			{
				Enabled = 0 != m_at.BackTestPerformance.Position;
				base.UpdateCellValue();
			}
		}
		#endregion

		/// <summary>
		/// Risk capital column; only a positive value gets the PositiveRiskCapital colors, while
		/// zero and negative both fall back to FlatRiskCapital.
		/// </summary>
		private class RiskObj : MoneyObj
		{
			public RiskObj(IStrategyAT strategy, IPortfolioProperties props, GridSettingsRegistry gridSettings)
					: base(() => strategy.BackTestPerformance.Risk, props, gridSettings)
			{
			}

			public override Color BGColor()
			{
				return Value > 0 ? DrawingColorHelper.IntToColor(GridSettings["PositiveRiskCapital"].Background, AlphaType.Skip) : DrawingColorHelper.IntToColor(GridSettings["FlatRiskCapital"].Background, AlphaType.Skip);
			}

			public override Color FGColor()
			{
				return Value > 0 ? DrawingColorHelper.IntToColor(GridSettings["PositiveRiskCapital"].Foreground, AlphaType.Skip) : DrawingColorHelper.IntToColor(GridSettings["FlatRiskCapital"].Foreground, AlphaType.Skip);
			}
		}

		/// <summary>
		/// Open profit or loss column, colored by sign into positive, negative or flat.
		/// </summary>
		private class OpenPLObj : MoneyObj
		{
			public OpenPLObj(IStrategyAT strategy, IPortfolioProperties props, GridSettingsRegistry gridSettings)
				: base(() => strategy.BackTestPerformance.OpenPL, props, gridSettings)
			{
			}

			public override Color BGColor()
			{
				if (Value > 0)
					return DrawingColorHelper.IntToColor(GridSettings["PositiveOpenPL"].Background, AlphaType.Skip);
				if (Value < 0)
					return DrawingColorHelper.IntToColor(GridSettings["NegativeOpenPL"].Background, AlphaType.Skip);
				return DrawingColorHelper.IntToColor(GridSettings["FlatOpenPL"].Background, AlphaType.Skip);
			}

			public override Color FGColor()
			{
				if (Value > 0)
					return DrawingColorHelper.IntToColor(GridSettings["PositiveOpenPL"].Foreground, AlphaType.Skip);
				if (Value < 0)
					return DrawingColorHelper.IntToColor(GridSettings["NegativeOpenPL"].Foreground, AlphaType.Skip);
				return DrawingColorHelper.IntToColor(GridSettings["FlatOpenPL"].Foreground, AlphaType.Skip);
			}
		}

		/// <summary>
		/// Closed net profit column, colored by sign in the same way as OpenPLObj.
		/// </summary>
		private class NetProfitObj : MoneyObj
		{
			public NetProfitObj(IStrategyAT strategy, IPortfolioProperties props, GridSettingsRegistry gridSettings)
				: base(() => strategy.BackTestPerformance.NetProfit, props, gridSettings)
			{
			}

			public override Color BGColor()
			{
				if (Value > 0)
					return DrawingColorHelper.IntToColor(GridSettings["PositiveNetProfit"].Background, AlphaType.Skip);
				if (Value < 0)
					return DrawingColorHelper.IntToColor(GridSettings["NegativeNetProfit"].Background, AlphaType.Skip);
				return DrawingColorHelper.IntToColor(GridSettings["FlatNetProfit"].Background, AlphaType.Skip);
			}

			public override Color FGColor()
			{
				if (Value > 0)
					return DrawingColorHelper.IntToColor(GridSettings["PositiveNetProfit"].Foreground, AlphaType.Skip);
				if (Value < 0)
					return DrawingColorHelper.IntToColor(GridSettings["NegativeNetProfit"].Foreground, AlphaType.Skip);
				return DrawingColorHelper.IntToColor(GridSettings["FlatNetProfit"].Foreground, AlphaType.Skip);
			}
		}

		/// <summary>
		/// Equity is computed on each read as net profit plus open P/L; for example 100 + (-250) =
		/// -150 selects the NegativeEquity colors.
		/// </summary>
		private class EquityObj : MoneyObj
		{
			public EquityObj(IStrategyAT strategy, IPortfolioProperties props, GridSettingsRegistry gridSettings)
				: base(
						() => strategy.BackTestPerformance.NetProfit + strategy.BackTestPerformance.OpenPL, props, gridSettings)
			{
			}

			public override Color BGColor()
			{
				if (Value > 0)
					return DrawingColorHelper.IntToColor(GridSettings["PositiveEquity"].Background, AlphaType.Skip);
				if (Value < 0)
					return DrawingColorHelper.IntToColor(GridSettings["NegativeEquity"].Background, AlphaType.Skip);
				return DrawingColorHelper.IntToColor(GridSettings["FlatEquity"].Background, AlphaType.Skip);
			}

			public override Color FGColor()
			{
				if (Value > 0)
					return DrawingColorHelper.IntToColor(GridSettings["PositiveEquity"].Foreground, AlphaType.Skip);
				if (Value < 0)
					return DrawingColorHelper.IntToColor(GridSettings["NegativeEquity"].Foreground, AlphaType.Skip);
				return DrawingColorHelper.IntToColor(GridSettings["FlatEquity"].Foreground, AlphaType.Skip);
			}
		}

		/// <summary>
		/// Base for currency columns; the currency object is read once from the properties at
		/// construction.
		/// </summary>
		private abstract class MoneyObj : BaseCellStyle<double>
		{
			private readonly IPrefCurrency m_cur;

			public MoneyObj(TValueGetter<double> getter, IPortfolioProperties props, GridSettingsRegistry gridSettings)
				: base(getter, gridSettings)
			{
				m_cur = props.Currency;
			}

			/// <summary>
			/// Prefixes the currency sign to the value in invariant N format, which gives group
			/// separators and two decimals: 1234.5 becomes the sign followed by "1,234.50" whatever
			/// the user's culture.
			/// </summary>
			public override string ToString()
			{
				return m_cur.ValueSign + Value.ToString("N", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Builds the value object for one column of one strategy; the instrument and status
		/// columns get inline getters, the other types capture the strategy inside their own
		/// classes, and an unknown type throws.
		/// </summary>
		internal static IValueObj ValueObj(ePerformanceDataType dataType, IStrategyAT strat, IPortfolioProperties props,
																		 GridSettingsRegistry gridSettings)
		{
			switch (dataType)
			{
				case ePerformanceDataType.eInstrument:
					return new InstrumentObj(() => strat.Instrument, gridSettings);
				case ePerformanceDataType.eMessage:
					return new CustomTextObj(() => strat.Status, gridSettings);
				case ePerformanceDataType.ePosition:
					return new PositionObj(strat, gridSettings);
				case ePerformanceDataType.eOPnL:
					return new OpenPLObj(strat, props, gridSettings);
				case ePerformanceDataType.eNetProfit:
					return new NetProfitObj(strat, props, gridSettings);
				case ePerformanceDataType.eRisk:
					return new RiskObj(strat, props, gridSettings);
				case ePerformanceDataType.eEquity:
					return new EquityObj(strat, props, gridSettings);
				case ePerformanceDataType.ePaused:
					return new PauseResumeObj(strat);
				case ePerformanceDataType.eClose:
					return new ClosePositionObj(strat);
				default:
					throw new ArgumentOutOfRangeException("dataType");
			}
		}
		#endregion

		/// <summary>
		/// Column kinds; the declaration order matches RT_Types and AT_Types.
		/// </summary>
		public enum ePerformanceDataType
		{
			eInstrument,
			ePosition,
			eOPnL,
			eNetProfit,
			eRisk,
			eEquity,
			eMessage,
			ePaused,
			eClose
		}
		/// <summary>
		/// Only the two button columns have tooltips; every other type returns an empty string
		/// rather than null.
		/// </summary>
		public static string ColToolTip(this ePerformanceDataType t)
		{
			switch (t)
			{
				case ePerformanceDataType.ePaused:
					return Resources.RTProgress_ColToolTip_Pause_Resume_send_Orders;
				case ePerformanceDataType.eClose:
					return Resources.RTProgress_ColToolTip_Close_Position;
				default:
					return string.Empty;
			}
		}
	}

	/// <summary>
	/// One grid row for one strategy, holding one value object per column and a dirty flag that
	/// defers cell refreshes.
	/// </summary>
	class Row
	{
		private readonly IStrategyAT m_strategy_at;
		/// <summary>
		/// Keyed by column type, so a duplicate type in the column list makes Dictionary.Add throw
		/// in the constructor.
		/// </summary>
		private readonly Dictionary<RTProgress.ePerformanceDataType, RTProgress.IValueObj> cells = new Dictionary<RTProgress.ePerformanceDataType, RTProgress.IValueObj>();
		/// <summary>
		/// Starts dirty so the first EnsureUpdated fills every cell.
		/// </summary>
		private bool m_is_dirty = true;

		public Row(IEnumerable<RTProgress.ePerformanceDataType> cols, IStrategyAT strategyAT,
							 IPortfolioProperties _props, GridSettingsRegistry gridSettings)
		{
			m_strategy_at = strategyAT;
			foreach (RTProgress.ePerformanceDataType t in cols)
			{
				cells.Add(t, RTProgress.ValueObj(t, m_strategy_at, _props, gridSettings));
			}
		}


		/// <summary>
		/// Throws KeyNotFoundException for a column type the row was not built with.
		/// </summary>
		public RTProgress.IValueObj this[RTProgress.ePerformanceDataType type]
		{
			get
			{
				return cells[type];
			}
		}

		/// <summary>
		/// When hidden, only marks the row dirty so the refresh waits for EnsureUpdated; when
		/// visible, refreshes at once.
		/// </summary>
		public void UpdateValues(bool visible_now)
		{
			if (!visible_now)
			{
				m_is_dirty = true;
				return;
			}
			do_update();
		}
		public void EnsureUpdated()
		{
			if (m_is_dirty) do_update();
		}

		/// <summary>
		/// Clears the flag before refreshing, then pushes every column's value into its cell, so
		/// all cells must already be created.
		/// </summary>
		private void do_update()
		{
			m_is_dirty = false;
			foreach (RTProgress.IValueObj value in cells.Values)
			{
				value.UpdateCellValue();
			}
		}

		public IStrategyAT StrategyAT
		{
			get { return m_strategy_at; }
		}
	}
}
