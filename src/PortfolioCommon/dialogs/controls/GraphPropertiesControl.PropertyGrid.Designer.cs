namespace PortfolioCommon.dialogs.controls
{
    partial class GraphPropertiesControl
    {
	private System.Windows.Forms.PropertyGrid propertyGrid;
    }
}
