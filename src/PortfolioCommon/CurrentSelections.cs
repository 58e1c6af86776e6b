using System.Collections.Generic;
using PMAdapterInterface;
using PMAdapterInterface.environment;

namespace PortfolioCommon
{
  /// <summary>
  /// The five selection kinds of the DataMediator. Each takes a new selection as its own list, and
  /// hands an async selection on to the matching DataMediator method.
  /// </summary>
  public class CurrentSymbols : Current<GridRangeOwned>, ICurrentSymbolsEx
  {
    public CurrentSymbols(Environment _environment, DataMediator _host)
      : base(_environment, _host)
    {
    }

    protected override void ChangeSelection(List<GridRangeOwned> _new)
    {
      selection = _new;
    }

    protected override void ChangeDMSelection(GridRangeOwned _new)
    {
      selectionsHost.SelectSymbol(_new);
    }

    protected override void ChangeDMSelection(List<GridRangeOwned> _new)
    {
      selectionsHost.SelectSymbols(_new);
    }
  }

  public class CurrentStrategies : Current<int>, ICurrentStrategiesEx
  {
    public CurrentStrategies(Environment _environment, DataMediator _host)
      : base(_environment, _host)
    {
    }

    /// <summary>
    /// Drops the selected indexes that are no longer strategies of the portfolio manager.
    /// </summary>
    public void Update()
    {
      int count = portfolioManager == null ? 0 : portfolioManager.Strategies.Count;
      selection.RemoveAll(index => index < 0 || index >= count);
    }

    protected override void ChangeSelection(List<int> _new)
    {
      selection = _new;
    }

    protected override void ChangeDMSelection(int _new)
    {
      selectionsHost.SelectStrategy(_new);
    }

    protected override void ChangeDMSelection(List<int> _new)
    {
      selectionsHost.SelectStrategyWithSymbols(_new.ToArray());
    }
  }

  public class CurrentSymbolList : Current<int>, ICurrentSymbolListEx
  {
    public CurrentSymbolList(Environment _environment, DataMediator _host)
      : base(_environment, _host)
    {
    }

    protected override void ChangeSelection(List<int> _new)
    {
      selection = _new;
    }

    protected override void ChangeDMSelection(int _new)
    {
      selectionsHost.SelectSymbolList(_new);
    }

    /// <summary>
    /// Only one symbol list is selected at a time: the first of the list.
    /// </summary>
    protected override void ChangeDMSelection(List<int> _new)
    {
      if (_new.Count > 0)
        selectionsHost.SelectSymbolList(_new[0]);
    }
  }

  public class CurrentSignalList : Current<int>, ICurrentSignalListEx
  {
    public CurrentSignalList(Environment _environment, DataMediator _host)
      : base(_environment, _host)
    {
    }

    protected override void ChangeSelection(List<int> _new)
    {
      selection = _new;
    }

    protected override void ChangeDMSelection(int _new)
    {
      selectionsHost.SelectSignalList(_new);
    }

    /// <summary>
    /// Only one signal list is selected at a time: the first of the list.
    /// </summary>
    protected override void ChangeDMSelection(List<int> _new)
    {
      if (_new.Count > 0)
        selectionsHost.SelectSignalList(_new[0]);
    }
  }

  public class CurrentSignals : Current<SignalIdOwned>, ICurrentSignalsEx
  {
    public CurrentSignals(Environment _environment, DataMediator _host)
      : base(_environment, _host)
    {
    }

    protected override void ChangeSelection(List<SignalIdOwned> _new)
    {
      selection = _new;
    }

    protected override void ChangeDMSelection(SignalIdOwned _new)
    {
      selectionsHost.SelectSignal(_new);
    }

    protected override void ChangeDMSelection(List<SignalIdOwned> _new)
    {
      selectionsHost.SelectSignals(_new);
    }
  }
}
