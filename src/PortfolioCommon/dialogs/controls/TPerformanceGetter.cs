using PMAdapterInterface.portfolio;

namespace PortfolioCommon.dialogs.controls
{
    /// <summary>
    /// Reads one value of a line from a bar.
    /// </summary>
    internal delegate double TPerformanceGetter(PortfolioBarPerformance pf);
}
