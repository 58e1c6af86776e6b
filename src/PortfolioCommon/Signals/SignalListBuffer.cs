/*
 * Stores any object on the clipboard under a fixed custom format name, then checks for it or reads
 * it back under that same name.
 */
using System;
using System.Windows.Forms;

namespace PortfolioCommon.Signals
{
	public sealed class SignalListBuffer
	{
		static string signals_list_format_string = "AlviZo SignalList Clipboard Format Name 1.0";
		public static void SaveRawDataToClipboard( object signal_list )
		{
			Clipboard.SetData(signals_list_format_string, signal_list);
		}
		public static bool IsMeInClipboard()
		{
			bool result = false;
			// Any exception from the clipboard query is swallowed, so the check reports false
			// instead of failing.
			try
			{
				result = Clipboard.ContainsData(signals_list_format_string);
			}
			catch (Exception)
			{

			}
			return result;
		}

		public static object RestoreRawDataFromClipBoard()
		{
			return Clipboard.GetData(signals_list_format_string);
		}

	}
}
