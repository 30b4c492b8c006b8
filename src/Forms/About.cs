using System;
using System.Windows.Forms;

namespace VeltaLix.Forms {
	/// <summary>
	/// Shows the assembly information that AssemblyInfo reads at run time.
	/// </summary>
	public partial class About : Form {
		public About() {
			InitializeComponent();
			this.Text = string.Format("About {0}", AssemblyInfo.Title);
			lbTitle.Text = AssemblyInfo.Title;
			lbVersion.Text = string.Format("Version {0}", AssemblyInfo.AssemblyVersion);
			lbCopyright.Text = AssemblyInfo.Copyright;
			lbCompany.Text = AssemblyInfo.Company;
			lbDescription.Text = AssemblyInfo.Description;
		}
	}
}
