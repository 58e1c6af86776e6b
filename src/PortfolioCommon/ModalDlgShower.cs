namespace PortfolioCommon {
	public class ModalDlgShower {
		/// <summary>
		/// Blocks until the dialog wrapped around the activator closes.
		/// </summary>
		public static void Show(IModalDlgActivator _activator){
			new UnmanagedModalDlgWrap{Activator = _activator}.ShowDialog();
		}
	}
}
