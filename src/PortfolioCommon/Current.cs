/*
 * Keeps an ordered list of selected items and raises the environment's CurrentSelectionChange
 * event when it changes. ChangeOuter compares the incoming list with the held one and, only if
 * they differ, hands it to the subclass through ChangeSelection and raises the event. SelectAsync
 * instead queues a call to the subclass's ChangeDMSelection on the environment's AsyncHelper
 * active object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;
using TSSupport;
using TSSupport.ActiveObject;

namespace PortfolioCommon
{
  public abstract class Current<T> : ICurrentSelectionEx<T> where T : IComparable
  {
    protected List<T> selection;
    protected readonly Environment environment;
    protected readonly IEventGenerator curCellChange;
    protected IPortfolioManager portfolioManager;

    protected readonly DataMediator selectionsHost;

    private readonly EventWindowsQueue m_async_call_helper;

    protected Current(Environment _environment, DataMediator _host)
    {
      selection = new List<T>();
      environment = _environment;
      m_async_call_helper = new EventWindowsQueue(environment.AsyncHelper);
      selectionsHost = _host;
      curCellChange = environment.EventsGenerators.GetGenerator(EventsID.CurrentSelectionChange);
    }
    protected Current(Current<T> _from)
      : this( _from.environment, _from.selectionsHost)
    {
      // The chained constructor builds a fresh queue and fetches the event generator; only the
      // list is copied, into a new List so the two objects don't share it.
      selection = new List<T>( _from.selection);
    }
    #region ICurrentSelection Members
    
    /// <summary>
    /// Изменяет внутреннее состояние объекта.
    /// </summary>
    /// <returns>true - если внутреннее состояние объекта изменено.</returns>
    internal bool ChangeInner( List<T > _new)
    {
      try
      {

        // Order matters: [a, b] against [b, a] differs at index 0 through CompareTo and counts as
        // a change. selection is not assigned here; only ChangeSelection receives the new list.
        bool same = (selection.Count == _new.Count );
        for(int i = 0; same && i< _new.Count; ++i )
        {
          same = (selection[i].CompareTo( _new[i]) == 0 );
        }
        if (!same)
        {
          ChangeSelection( _new);
          return true;
        }
      }
      catch (Exception _e)
      {
        // A throwing CompareTo or ChangeSelection is logged and reported as no change, so
        // ChangeOuter then raises no event.
        System.Diagnostics.Trace.TraceError(_e.ToString());
      }
      return false;
    }
	
    internal void ChangeOuter(CurrentContext<T> _data)
    {
      if (ChangeInner(_data.AsList ()))
      {
        curCellChange.Generate(_data);
      }
    }

    internal void ResetInner()
    {
      // Clears through the same comparison, so an already empty selection gets no ChangeSelection
      // call.
      ChangeInner(new List<T>());
    }

    protected abstract void ChangeSelection( List<T > _new);

    #endregion

    #region ICurrentSelectionEx Members
	
    public IPortfolioManager PortfolioManager
    {
      set {portfolioManager = value ;}
    }

    public int Count
    {
      get { return selection.Count; }
    }

    public T this[int index]
    {
      get { return selection[index]; }
    }

    public void SelectAsync(T _selection)
    {
      m_async_call_helper.CallAsync(this, _selection);
    }

    public void SelectAsync(List<T > _selection)
    {
      // The list is captured by reference, not copied, so changes the caller makes before the
      // queued call runs are seen by it.
      m_async_call_helper.CallAsync(this, _selection);
    }
    #endregion

    protected abstract void ChangeDMSelection(T _new);
    protected abstract void ChangeDMSelection(List<T> _new);

    private class EventWindowsQueue
    {
      private readonly ActiveObject m_transport;

      public void CallAsync(Current<T> _acceptor, T _selection)
      {
        m_transport.DoAsync(() => _acceptor.ChangeDMSelection(_selection));
      }

      public void CallAsync(Current<T> _acceptor, List<T> _selection)
      {
        m_transport.DoAsync(() => _acceptor.ChangeDMSelection(_selection));
      }

      public EventWindowsQueue(ActiveObject transport)
      {
        m_transport = transport;
      }
    }
  }
}
