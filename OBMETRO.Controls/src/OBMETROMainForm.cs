using System.Windows.Forms;

namespace OBMETRO.Controls {
	/// <summary>
	/// The base of the consuming program's main form. OBMETROTimeoutForm looks for an open one to
	/// take its title and icon from.
	/// </summary>
	public class OBMETROMainForm : Form {
	}
}
