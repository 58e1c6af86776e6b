/*
 * Shows real-time progress for a portfolio as a grid, in back-test or auto-trading mode, and lets
 * the user pause, resume or close positions from a context menu. The constructor fixes the mode
 * first, because the settings, column types, caption and registry key all depend on it. It then
 * builds the grid: a fixed header row, then for each strategy a spanning caption row and one data
 * row per instrument. Each data row is tagged with its strategy and instrument index, and every
 * menu command and the refresh timer work through that tag. Column widths are kept in
 * m_col_widths, recaptured when the user resizes a column, and saved to and loaded from the
 * registry when visibility changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection.Emit;
using System.Windows.Forms;
using PMAdapterInterface;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;
using PortfolioCommon.Strings;
using PowerLanguage;
using SimplesNet;
using SimplesNet.GridUISettings;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Views;
using SourceGrid.Selection;
using Range = SourceGrid.Range;

namespace PortfolioCommon.dialogs
{
	public class RTProgressCtrl: UserControl
	{
		/// <summary>
		/// Set once in the constructor from the Mode argument; the settings, column types, caption,
		/// header colour and registry key all branch on it.
		/// </summary>
		private readonly ERTMode m_mode;
		private readonly IPortfolioAT m_portfolio_at;
		private readonly IPortfolioManager m_portfolio_manager;
		/// <summary>
		/// Every strategy added to the grid, in the order its rows were inserted.
		/// </summary>
		private readonly List <IStrategyData> m_strategy = new List <IStrategyData> ();
		/// <summary>
		/// Ticks every 50 ms to refresh only the visible rows.
		/// </summary>
		private readonly Timer m_redraw_timer = new Timer ();

		/// <summary>
		/// Column kinds for the current mode; cols is its length and the grid's column count.
		/// </summary>
		private RTProgress.ePerformanceDataType [] col_types;
		private int cols;

		/// <summary>
		/// Current column widths; null or empty means the grid still has to autosize and capture
		/// them.
		/// </summary>
		private List <ColWidth> m_col_widths;

		// disable OnColumnWidthChanged during columns modifications;
		bool lock_ColumnWidthChanged = false;

		/// <summary>
		/// Only back-test mode uses the performance grid settings; any other mode falls through to
		/// the auto-trading settings.
		/// </summary>
		private GridSettingsRegistry GridSettings
		{
			get
			{
				switch (m_mode)
				{
				case ERTMode.eRTMBT:
					return GlobalSettings.Instance.RTPerfomance_Grid;
				}

				return GlobalSettings.Instance.RTAutoTrading_Grid;
			}
		}

		#region grid ctx menu

		private readonly ToolStripMenuItem pauseAll = new ToolStripMenuItem (ResourceStr.PauseAll);
		private readonly ToolStripMenuItem resumeAll = new ToolStripMenuItem (ResourceStr.ResumeAll);
		private readonly ToolStripMenuItem closeAll = new ToolStripMenuItem (ResourceStr.CloseAll);
		private readonly ToolStripSeparator seprator1 = new ToolStripSeparator ();

		private readonly ToolStripMenuItem pauseSelected = new ToolStripMenuItem (ResourceStr.PauseSelected);
		private readonly ToolStripMenuItem resumeSelected = new ToolStripMenuItem (ResourceStr.ResumeSelected);
		private readonly ToolStripMenuItem closeSelected = new ToolStripMenuItem (ResourceStr.CloseSelected);
		private readonly ToolStripSeparator seprator2 = new ToolStripSeparator ();

		private readonly ToolStripMenuItem selectAll = new ToolStripMenuItem (ResourceStr.SelectAll);

		private readonly ContextMenuStrip gridCtxMenu = new ContextMenuStrip ();

		/// <summary>
		/// Hooks up handlers only; the items are added to the menu on each Opening by FillCtxMenu,
		/// so the enabled states are recomputed every time.
		/// </summary>
		private void InitCtxMenu ()
		{
			gridCtxMenu.Opening += ContextMenuOnPopup;
			GridControl.ContextMenuStrip = gridCtxMenu;

			pauseAll.Click += PauseAllOnClick;
			resumeAll.Click += ResumeAllOnClick;
			closeAll.Click += CloseAllOnClick;

			pauseSelected.Click += PauseSelectedOnClick;
			resumeSelected.Click += ResumeSelectedOnClick;
			closeSelected.Click += CloseSelectedOnClick;

			selectAll.Click += SelectAllOnClick;
			selectAll.ShortcutKeys = Keys.A | Keys.Control;
		}

		/// <summary>
		/// For each selected row that has a strategy/instrument tag, closes that instrument's
		/// position and refreshes its close cell so the change shows before the next tick. Header
		/// rows have no such tag and are skipped.
		/// </summary>
		private void CloseSelectedOnClick (object sender, EventArgs eventArgs)
		{
			var rows = GridControl.Selection.GetSelectionRegion ().GetRowsIndex ();
			foreach (var row in rows)
			{
				var pair = GridControl.Rows [row].Tag as Pair <IStrategyData, int>;
				if (pair == null)
					continue;

				var str = pair.First;
				var ins = pair.Second;

				str.RawItem (ins).Control.ClosePosition ();
				str[ins, RTProgress.ePerformanceDataType.eClose].UpdateCellValue ();
			}
		}

		private void SelectAllOnClick (object sender, EventArgs eventArgs)
		{
			// Selects from the top-left cell to the bottom-right one, header rows included; the
			// commands skip untagged rows anyway.
			GridControl.Selection.SelectRange (new Range (0, 0, GridControl.RowsCount - 1, GridControl.ColumnsCount - 1), true);
		}

		/// <summary>
		/// Sets the pause flag on each selected instrument, then refreshes its paused cell right
		/// away.
		/// </summary>
		private void PauseResumeSelected (bool isPause)
		{
			var rows = GridControl.Selection.GetSelectionRegion ().GetRowsIndex ();
			foreach (var row in rows)
			{
				var pair = GridControl.Rows [row].Tag as Pair <IStrategyData, int>;
				if (pair == null)
					continue;

				var str = pair.First;
				var ins = pair.Second;

				str.RawItem (ins).Control.Pause = isPause;
				str[ins, RTProgress.ePerformanceDataType.ePaused].UpdateCellValue ();
			}
		}

		private void ResumeSelectedOnClick (object sender, EventArgs eventArgs)
		{
			PauseResumeSelected (false);
		}

		private void PauseSelectedOnClick (object sender, EventArgs eventArgs)
		{
			PauseResumeSelected (true);
		}

		/// <summary>
		/// Same as closing the selection, but walks every grid row.
		/// </summary>
		private void CloseAllOnClick (object sender, EventArgs eventArgs)
		{
			for (int i = 0; i < GridControl.Rows.Count; i ++)
			{
				var pair = GridControl.Rows [i].Tag as Pair <IStrategyData, int>;
				if (pair == null)
					continue;

				var str = pair.First;
				var ins = pair.Second;

				str.RawItem (ins).Control.ClosePosition ();
				str[ins, RTProgress.ePerformanceDataType.eClose].UpdateCellValue ();
			}
		}

		/// <summary>
		/// Applies the pause flag to every tagged row in the grid, whatever is selected.
		/// </summary>
		private void PauseResumeAll (bool isPause)
		{
			for (int i = 0; i < GridControl.Rows.Count; i ++)
			{
				var pair = GridControl.Rows [i].Tag as Pair <IStrategyData, int>;
				if (pair == null)
					continue;

				var str = pair.First;
				var ins = pair.Second;

				str.RawItem (ins).Control.Pause = isPause;
				str[ins, RTProgress.ePerformanceDataType.ePaused].UpdateCellValue ();
			}
		}

		private void ResumeAllOnClick (object sender, EventArgs eventArgs)
		{
			PauseResumeAll (false);
		}

		private void PauseAllOnClick (object sender, EventArgs eventArgs)
		{
			PauseResumeAll (true);
		}

		/// <summary>
		/// A command is enabled only when at least one row would change. For example, if every
		/// position is 0 then IsAllEqual returns true and Close All is disabled. With no data rows,
		/// all three "All" commands are disabled, since the helpers return true on an empty set.
		/// </summary>
		private void updateCommandEnables ()
		{
			pauseAll.Enabled = !IsAllEqual (RTProgress.ePerformanceDataType.ePaused, true);
			resumeAll.Enabled = !IsAllEqual (RTProgress.ePerformanceDataType.ePaused, false);
			closeAll.Enabled = !IsAllEqual (RTProgress.ePerformanceDataType.ePosition, 0);

			selectAll.Enabled = true;

			// Leaves early so the selection helpers never run on an empty selection, where they
			// would also return true.
			if (GridControl.Selection.IsEmpty ())
			{
				pauseSelected.Enabled = false;
				resumeSelected.Enabled = false;
				closeSelected.Enabled = false;
				return;
			}

			pauseSelected.Enabled = !IsSelectedRowsEqual (RTProgress.ePerformanceDataType.ePaused, true);
			resumeSelected.Enabled = !IsSelectedRowsEqual (RTProgress.ePerformanceDataType.ePaused, false);
			closeSelected.Enabled = !IsSelectedRowsEqual (RTProgress.ePerformanceDataType.ePosition, 0);
		}

		/// <summary>
		/// Clears the menu and adds the items again in a fixed order; the Selected group and its
		/// separator appear only while rows are selected.
		/// </summary>
		private void FillCtxMenu ()
		{
			gridCtxMenu.Items.Clear ();

			updateCommandEnables ();

			gridCtxMenu.Items.Add (pauseAll);
			gridCtxMenu.Items.Add (resumeAll);
			gridCtxMenu.Items.Add (closeAll);
			gridCtxMenu.Items.Add (seprator1);

			if (!GridControl.Selection.IsEmpty ())
			{
				gridCtxMenu.Items.Add (pauseSelected);
				gridCtxMenu.Items.Add (resumeSelected);
				gridCtxMenu.Items.Add (closeSelected);
				gridCtxMenu.Items.Add (seprator2);
			}

			gridCtxMenu.Items.Add (selectAll);
		}

		private void ContextMenuOnPopup (object sender, EventArgs eventArgs)
		{
			FillCtxMenu ();
		}

		#endregion

		/// <summary>
		/// Returns true unless some tagged selected row's value differs from val, and stops at the
		/// first mismatch. The cast unboxes, so the cell value must really hold an int.
		/// </summary>
		private bool IsSelectedRowsEqual (RTProgress.ePerformanceDataType data_type, int val)
		{
			var rows = GridControl.Selection.GetSelectionRegion ().GetRowsIndex ();
			bool result = true;
			foreach (var row in rows)
			{
				var pair = GridControl.Rows [row].Tag as Pair <IStrategyData, int>;
				if (pair == null)
					continue;

				if ((int)pair.First[pair.Second, data_type].GetValue () != val)
				{
					result = false;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Same check for boolean cells such as the paused flag.
		/// </summary>
		private bool IsSelectedRowsEqual (RTProgress.ePerformanceDataType data_type, bool val)
		{
			var rows = GridControl.Selection.GetSelectionRegion ().GetRowsIndex ();
			bool result = true;

			foreach (var row in rows)
			{
				var pair = GridControl.Rows [row].Tag as Pair <IStrategyData, int>;
				if (pair == null)
					continue;

				if ((bool)pair.First[pair.Second, data_type].GetValue () != val)
				{
					result = false;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Like IsSelectedRowsEqual, but walks all grid rows; true when no tagged row differs.
		/// </summary>
		private bool IsAllEqual (RTProgress.ePerformanceDataType data_type, int val)
		{
			bool result = true;
			for (int i = 0; i < GridControl.Rows.Count; i ++)
			{
				var pair = GridControl.Rows [i].Tag as Pair <IStrategyData, int>;
				if (pair == null)
					continue;

				if ((int)pair.First[pair.Second, data_type].GetValue () != val)
				{
					result = false;
					break;
				}
			}

			return result;
		}

		private bool IsAllEqual (RTProgress.ePerformanceDataType data_type, bool val)
		{
			bool result = true;
			for (int i = 0; i < GridControl.Rows.Count; i ++)
			{
				var pair = GridControl.Rows [i].Tag as Pair <IStrategyData, int>;
				if (pair == null)
					continue;

				if ((bool)pair.First[pair.Second, data_type].GetValue () != val)
				{
					result = false;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Rebuilds fonts from the current settings and sets row heights from the measured text
		/// height plus a scaled margin, never below the scaled minimum. For example, with a text
		/// height of 15.2 and ScaleValue returning 6 and 20, the rows get ceil(15.2) + 6 = 22.
		/// </summary>
		private void UpdateGridUI ()
		{
			int min_header_height = DisplaySetting.ScaleValue (20);
			int header_row_height = 20;
			int data_row_height = 20;

			using (var g = CreateGraphics ())
			{
				GridControl.FontHeader = new Font (GridSettings.FontNameHeader, GridSettings.FontSizeHeader, GridSettings.FontBoldHeader ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point);
				GridControl.FontData = new Font (GridSettings.FontNameData, GridSettings.FontSizeData, GridSettings.FontBoldData ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point);

				var sz_h = g.MeasureString ("Querty", GridControl.FontHeader, 500);
				header_row_height = (int)Math.Ceiling (sz_h.Height) + DisplaySetting.ScaleValue (6);

				var sz_d = g.MeasureString ("Querty", GridControl.FontData, 500);
				data_row_height = (int)Math.Ceiling (sz_d.Height) + DisplaySetting.ScaleValue (6);
			}

			if (header_row_height < min_header_height)
				header_row_height = min_header_height;

			if (data_row_height < min_header_height)
				data_row_height = min_header_height;

			foreach (var r in GridControl.Rows)
			{
				r.Height = r.IsHeader ? header_row_height : data_row_height;
			}

			// Reapplies known widths, or autosizes and captures the result. Either way the lock
			// keeps the width-change handler from overwriting m_col_widths partway through.
			if (m_col_widths != null && m_col_widths.Count > 0)
			{
				DoWithLockColumnWidthChanged(() => GridControl.AutoResizeColumns (m_col_widths), ref lock_ColumnWidthChanged);
			}
			else
			{
				DoWithLockColumnWidthChanged(() =>
				                             {
					                             GridControl.AutoResizeColumns ();
					                             m_col_widths = GridControl.CalcColsWidths ();
				                             }, ref lock_ColumnWidthChanged);
			}


			GridControl.Invalidate ();
		}

		/// <summary>
		/// Order matters. m_mode must be set before InitializeComponent, which reads GridSettings;
		/// the grid must exist before the menu is attached; and the manager fields must be set
		/// before InitControlPage adds the strategies.
		/// </summary>
		public RTProgressCtrl (Mode mode, IPortfolioManager pm)
		{
			m_mode = mode == Mode.RT
				? ERTMode.eRTMBT
				: ERTMode.eRTMAT;

			InitializeComponent ();

			InitCtxMenu ();
			FillCtxMenu ();

			// Any change to the grid settings re-runs UpdateGridUI to apply the new fonts and row
			// heights.
			GridSettings.PropertyChanged += OnGridSettingsChanged;

			m_portfolio_manager = pm;
			m_portfolio_at = m_portfolio_manager.ATRT;

			InitCaption ();
			InitControlPage ();

			this.VisibleChanged += OnVisibleChanged;

			m_redraw_timer.Tick += (sender, args) => UpdateGrid ();
			m_redraw_timer.Interval = 50;
			m_redraw_timer.Start ();

			// Makes the strategy item behind the active row the current one; header rows and an
			// empty position are ignored.
			GridControl.Selection.SelectionChanged += (sender, args) =>
			                                          {
				                                          var pos = GridControl.Selection.ActivePosition;
				                                          if (pos.IsEmpty ())
					                                          return;

				                                          var pair = GridControl.Rows [pos.Row].Tag as Pair <IStrategyData, int>;
				                                          if (null == pair)
					                                          return;

				                                          PMAdapterInterface.CurrentStrategyContext.Instance.SetCurrent (pair.First.RawItem (pair.Second));
			                                          };
		}

		/// <summary>
		/// Asks each strategy to update only the rows now in view, so the cost per tick depends on
		/// the visible rows rather than the total. If no scrollable row is visible it returns
		/// early, and the finally block still resumes layout.
		/// </summary>
		void UpdateGrid ()
		{
			GridControl.SuspendLayout ();
			try
			{
				var first_visiable_row = GridControl.Rows.FirstVisibleScrollableRow;
				if (!first_visiable_row.HasValue)
					return;

				var last_visiable_row = GridControl.Rows.LastVisibleScrollableRow;
				if (!last_visiable_row.HasValue)
					return;

				for (int i = first_visiable_row.Value; i <= last_visiable_row.Value; i ++)
				{
					var pair = GridControl.Rows [i].Tag as Pair <IStrategyData, int>;
					if (null != pair)
						pair.First.EnsureUpdated (pair.Second);
				}
			}
			finally
			{
				GridControl.ResumeLayout ();
			}
		}

		public string Caption
		{
			get { return this.Text; }
		}

		private void InitCaption ()
		{
			switch (m_mode)
			{
			case ERTMode.eRTMBT:
				this.Text = ResourceStr.RTBackTestCaption;
				break;
			case ERTMode.eRTMAT:
				this.Text = ResourceStr.AutoTradingCpation;
				break;
			default:
				throw new Exception ("InvalidProgressMode");
			}
		}

		/// <summary>
		/// Appends a header row holding the strategy caption and spans it across all cols columns.
		/// </summary>
		private void AddStrategyHeader (IStrategyData str)
		{
			var row = GridControl.Rows.Count;
			GridControl.Rows.Insert (row, true);
			GridControl [row, 0] = GridControl.CreateStrategyHeader (str.Caption);
			GridControl [row, 0].ColumnSpan = cols;
		}

		/// <summary>
		/// Appends one row per instrument, with one cell per column bound to that instrument's
		/// data, and tags each row with (strategy, instrument index). For example, three
		/// instruments added when the grid has 5 rows fill rows 5 to 7, and SetGridInterval
		/// receives (5, 8): the end is the row count after insertion.
		/// </summary>
		private void AddSymbolsGrid (IStrategyData str)
		{
			var start_row = GridControl.Rows.Count;
			var instruments_count = str.Rows;
			var cols_count = str.Cols;

			for (int ins = 0; ins < instruments_count; ins ++)
			{
				var row = GridControl.Rows.Count;
				GridControl.Rows.Insert (row, false);

				for (int col = 0; col < cols_count; col ++)
				{
					// The column index picks both the cell kind from col_types and the data kind
					// from the strategy's PerformanceData, so the two lists are read position by
					// position.
					var cell = GridControl.CreateDataCell (col_types [col], str [ins, str.PerformanceData [col]]);
					GridControl [row, col] = cell;
				}

				GridControl.Rows [row].Tag = new Pair <IStrategyData, int> (str, ins);
			}

			var end_row = GridControl.Rows.Count;

			str.SetGridInterval (start_row, end_row);
		}

		private void InitStrategyGrid (IStrategyData str)
		{
			AddStrategyHeader (str);
			AddSymbolsGrid (str);
		}

		/// <summary>
		/// Back-test mode wraps the strategy in StrategyData and auto-trading mode in
		/// StrategyDataAT; both share the grid settings of the mode.
		/// </summary>
		private void AddStrategyAT (IPortfolioStrategyAT ps, IPortfolioProperties props)
		{
			IStrategyData str;

			switch (m_mode)
			{
			case ERTMode.eRTMBT:
				str = new StrategyData (ps, props, GridSettings);
				break;
			case ERTMode.eRTMAT:
				str = new StrategyDataAT (ps, props, GridSettings);
				break;
			default:
				throw new ArgumentOutOfRangeException ();
			}

			AddStrategyImpl (str);
		}

		private void AddStrategyImpl (IStrategyData str)
		{
			InitStrategyGrid (str);
			m_strategy.Add (str);
		}

		/// <summary>
		/// Adds strategies in portfolio order, so their row blocks follow the same order, and then
		/// draws the closing border below the last row.
		/// </summary>
		private void InitStrategiesAT ()
		{
			if (m_portfolio_at == null)
				throw new Exception ("m_portfolio_at");

			int count = m_portfolio_at.Count;

			for (int i = 0; i < count; i ++)
			{
				AddStrategyAT (m_portfolio_at [i], m_portfolio_manager.PortfolioProperties);
			}

			GridControl.DrawLastRowBorder ();
		}

		/// <summary>
		/// Builds the fixed header row 0, sizes the columns from stored or autosized widths, and
		/// only then subscribes to resize and width-change events.
		/// </summary>
		private void InitGridHeader ()
		{
			switch (m_mode)
			{
			case ERTMode.eRTMBT:
				col_types = RTProgress.RT_Types;
				break;
			case ERTMode.eRTMAT:
				col_types = RTProgress.AT_Types;
				break;
			default:
				throw new ArgumentOutOfRangeException ();
			}

			cols = col_types.Length;

			GridControl.Columns.SetCount (cols);

			GridControl.Rows.Insert (0, true);

			for (int col = 0; col < cols; col ++)
			{
				GridControl [0, col] = GridControl.CreateHeader (col_types [col]);
			}


			GridControl.FixedRows = 1;
			var fixed_row = GridControl.Rows [0];
			fixed_row.Height += 1;

			m_col_widths = LoadColWidths ();

			if (m_col_widths != null && m_col_widths.Count > 0)
			{
				DoWithLockColumnWidthChanged(() => GridControl.AutoResizeColumns (m_col_widths), ref lock_ColumnWidthChanged);
			}
			else
			{
				DoWithLockColumnWidthChanged(() =>
				                             {
					                             GridControl.AutoResizeColumns ();
					                             m_col_widths = GridControl.CalcColsWidths ();
				                             }, ref lock_ColumnWidthChanged);
			}

			UpdateGrid ();

			GridControl.Resize += GridControlOnSizeChanged;
			GridControl.Columns.ColumnWidthChanged += ColumnsOnColumnWidthChanged;
		}

		/// <summary>
		/// Takes the flag by ref so this static helper can set the instance field. The finally
		/// block clears it even when the action throws, so later user resizes are still recorded.
		/// </summary>
		public static void DoWithLockColumnWidthChanged (Action _func, ref bool lock_ColumnWidthChanged)
		{
			lock_ColumnWidthChanged = true;
			try
			{
				_func ();
			}
			finally
			{
				lock_ColumnWidthChanged = false;
			}
		}

		/// <summary>
		/// Outside a locked block the change came from the user, so the whole width list is
		/// captured again.
		/// </summary>
		private void ColumnsOnColumnWidthChanged (object sender, SourceGrid.ColumnInfoEventArgs e)
		{
			if (!lock_ColumnWidthChanged)
			{
				m_col_widths = GridControl.CalcColsWidths ();
			}
		}

		/// <summary>
		/// Widths are saved when the control is hidden and reloaded, where any are stored, when it
		/// is shown. The reloaded list is applied on the next grid resize or UpdateGridUI.
		/// </summary>
		private void OnVisibleChanged (object sender, EventArgs e)
		{
			if (this.Visible)
				m_col_widths = LoadColWidths () ?? m_col_widths;
			else
				SaveColWidths ();
		}

		/// <summary>
		/// Writes nothing when no widths have been captured, which keeps an existing stored entry
		/// in place.
		/// </summary>
		private void SaveColWidths ()
		{
			if (m_col_widths != null && m_col_widths.Count > 0)
			{
				RegistryUtils.SaveParam (GetColsRegName (), new ColSettings (m_col_widths));
			}
		}

		/// <summary>
		/// Each mode has its own key, so back-test and auto-trading widths are stored apart.
		/// </summary>
		private string GetColsRegName ()
		{
			switch (m_mode)
			{
			case ERTMode.eRTMBT:
				return "RTColsSettings";
			case ERTMode.eRTMAT:
				return "ATColsSettings";
			default:
				throw new ArgumentOutOfRangeException ();
			}
		}

		/// <summary>
		/// Returns null when there is no stored entry, when it has no column list, or when loading
		/// throws; callers then autosize or keep their current widths.
		/// </summary>
		private List <ColWidth> LoadColWidths ()
		{
			try
			{
				var col_settigns = RegistryUtils.LoadParam (GetColsRegName (), (ColSettings)null);
				if (col_settigns != null && col_settigns.Cols != null)
				{
					return col_settigns.Cols;
				}
			}
			catch (Exception)
			{
				return null;
			}

			return null;
		}

		/// <summary>
		/// Fits the columns to the new size from the stored widths, with the lock set so the
		/// fitting is not recorded as a user change.
		/// </summary>
		private void GridControlOnSizeChanged (object sender, EventArgs eventArgs)
		{
			lock_ColumnWidthChanged = true;

			GridControl.AutoResizeColumns (m_col_widths);

			lock_ColumnWidthChanged = false;
		}

		/// <summary>
		/// Header first, because it sets the column count the strategy rows span; then the rows, a
		/// refresh, and fonts and heights.
		/// </summary>
		private void InitControlPage ()
		{
			InitGridHeader ();

			InitVisualThemeForMode ();

			if (m_portfolio_at != null)
				InitStrategiesAT ();

			UpdateGrid ();

			UpdateGridUI ();

			// The size message packs the width into the low 16 bits and the height into the high
			// bits. For example, 569 by 405 gives 569 | (405 << 16) = 26542649.
			var size_message = Message.Create (GridControl.Handle, 0x0005, new IntPtr (0),
			                                   new IntPtr (GridControl.Width | (GridControl.Height << 16)));
			var paint_message = Message.Create (GridControl.Handle, 0x000F, new IntPtr (0), new IntPtr (0));

			OnNotifyMessage (paint_message);
			OnNotifyMessage (size_message);
		}

		/// <summary>
		/// Auto-trading mode shows strategy headers in light green; every other mode uses the
		/// default header colour.
		/// </summary>
		private void InitVisualThemeForMode ()
		{
			switch (m_mode)
			{
			default:
				GridControl.StrategyHeaderView.BackColor = GridControls.DefaultHeaderBackColor;
				break;
			case ERTMode.eRTMAT:
				GridControl.StrategyHeaderView.BackColor = Color.LightGreen;
				break;
			}
		}

		private IContainer components;
		private GridControls GridControl;

		private void OnGridSettingsChanged (object sender, PropertyChangedEventArgs e)
		{
			UpdateGridUI ();
		}

		/// <summary> 
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
		protected override void Dispose (bool disposing)
		{
			// The settings outlive the control: a disposed control must not be asked to update.
			GridSettings.PropertyChanged -= OnGridSettingsChanged;
			// The timer is disposed whatever the disposing flag is, so its ticks stop refreshing a
			// grid that is being released.
			m_redraw_timer.Dispose ();
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Код, автоматически созданный компонентом "Конструктор компонентов"

		/// <summary> 
		/// Обязательный метод для поддержки конструктора - не изменяйте 
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent ()
		{
			// Built with the mode's settings, which is why m_mode has to be assigned before this
			// runs.
			GridControl = new GridControls (GridSettings);
			SuspendLayout ();
			// 
			// GridControl
			// 
			GridControl.BorderStyle = BorderStyle.FixedSingle;
			GridControl.Dock = DockStyle.Fill;
			GridControl.Location = new Point (0, 0);
			GridControl.Name = "GridControl";
			GridControl.OptimizeMode = CellOptimizeMode.ForRows;
			// Row selection mode makes a selection always cover whole rows, which the selection
			// commands read back through GetRowsIndex.
			GridControl.SelectionMode = GridSelectionMode.Row;
			GridControl.Size = new Size (569, 405);
			GridControl.TabIndex = 0;
			GridControl.TabStop = true;
			GridControl.ToolTipText = "";
			// 
			// RTProgressCtrl
			// 
			AutoScaleDimensions = new SizeF (6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add (GridControl);
			Name = "RTProgressCtrl";
			Size = new Size (569, 405);
			ResumeLayout (false);
		}

		#endregion
	}
}
