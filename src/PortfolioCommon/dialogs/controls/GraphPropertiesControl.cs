/*
 * User control that edits a PerformanceLines object in a categorized property grid. It re-raises
 * that object's LinePropertyChanged event as LineStyleChanged, so owners learn of edits made
 * through the grid.
 */
using System;
using System.Windows.Forms;

namespace PortfolioCommon.dialogs.controls
{
	public partial class GraphPropertiesControl : UserControl
	{
		private PerformanceLines m_properties_lines = new PerformanceLines();
		public event EventHandler LineStyleChanged;

		public GraphPropertiesControl()
		{
			InitializeComponent();
			propertyGrid.SelectedObject = m_properties_lines;
			m_properties_lines.LinePropertyChanged += PropertiesChanged;
		}

		public PerformanceLines PerformanceLines
		{
			get { return (PerformanceLines)propertyGrid.SelectedObject; }
			set
			{
				// The handler moves from the old object to the new one, so only the object being
				// shown raises LineStyleChanged. The value must not be null, because the
				// subscription below dereferences it.
				m_properties_lines.LinePropertyChanged -= PropertiesChanged;
				m_properties_lines = value;
				propertyGrid.SelectedObject = m_properties_lines;
				m_properties_lines.LinePropertyChanged += PropertiesChanged;
			}
		}

		public void ExpandAllGridItems()
		{
			propertyGrid.ExpandAllGridItems();
		}
		private void PropertiesChanged(object sender, EventArgs eventArgs)
		{
			// The original sender is passed on, not this control.
			if ( null != LineStyleChanged)
				LineStyleChanged(sender, eventArgs);
		}
	}
}
