namespace PortfolioCommon {
	public class ModalDlgShower {
		/// <summary>
		/// Blocks until the dialog wrapped around the activator closes.
		/// </summary>
		public static void Show(IModalDlgActivator _activator){
			new UnmanagedModalDlgWrap{Activator = _activator}.ShowDialog();
		}
	}

	/// <summary>
	/// Shows its own dialog, modal over the given owner, and returns when it closes.
	/// </summary>
	public interface IModalDlgActivator {
		void ShowModal(System.Windows.Forms.IWin32Window _owner);
	}

	/// <summary>
	/// An empty modal form that stays modal while the activator shows its dialog over it, and
	/// closes when that dialog returns.
	/// </summary>
	public class UnmanagedModalDlgWrap : System.Windows.Forms.Form {
		public IModalDlgActivator Activator { get; set; }

		public UnmanagedModalDlgWrap(){
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			Size = new System.Drawing.Size(1, 1);
		}

		protected override void OnShown(System.EventArgs e){
			base.OnShown(e);
			try {
				Activator.ShowModal(this);
			} finally {
				Close();
			}
		}
	}
}
