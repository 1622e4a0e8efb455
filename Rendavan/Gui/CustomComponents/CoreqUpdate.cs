/*
 * Builds one co-requisite line from a given update: a bullet image and the update title plus a
 * localized version text. Everything is set once in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
/// <summary>
/// One line of the list of updates a reviewed update relies on: a bullet and
/// the title and version of the co-requisite update.
/// </summary>
public class CoreqUpdate : Panel
{
	#region Fields

	private SULabel bullet;
	private SULabel coreqname;

	private Update update;

	RendavanLogger logger = RendavanLogger.Instance;

	#endregion

	#region Constructor
	public CoreqUpdate(Update u)
	{
		logger.Finer("Creating CoreqUpdate");
		update = u;
		InitializeComponent();
		AdjustComponent();
	}
	#endregion

	#region Properties
	public Update Update
	{
		get { return update; }
	}
	#endregion

	private void InitializeComponent()
	{
		this.bullet = new Rendavan.Gui.CustomComponents.SULabel();
		this.coreqname = new Rendavan.Gui.CustomComponents.SULabel();

		this.SuspendLayout();

		this.bullet.Location = new System.Drawing.Point(0, 0);
		this.bullet.Name = "bullet";
		this.bullet.Size = new System.Drawing.Size(16, 17);
		this.bullet.TabIndex = 0;
		this.bullet.ImageAlign = ContentAlignment.MiddleCenter;

		this.coreqname.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
		this.coreqname.Location = new System.Drawing.Point(20, 0);
		this.coreqname.Name = "coreqname";
		this.coreqname.Size = new System.Drawing.Size(400, 17);
		this.coreqname.TabIndex = 1;
		this.coreqname.Text = "Package Name";

		this.Controls.Add(this.coreqname);
		this.Controls.Add(this.bullet);

		this.Name = "CoreqUpdate";
		this.Size = new System.Drawing.Size(420, 17);
		this.ResumeLayout(false);
	}

	private void AdjustComponent()
	{
		BackColor = SystemColors.Window;
		bullet.Image = ResourceManager.Bullet;
		// The version is passed as a format argument of the localized VERSION_TEXT string.
		coreqname.Text = update.Title + " - " + ResourceManager.GetString("VERSION_TEXT", new string[] { update.Package.Version });

		// The measured height of the title line is used for the bullet, the label and the panel,
		// so the row follows the font.
		Size s = Tools.GetLineSize(coreqname);
		coreqname.Height = s.Height;
		bullet.Height = s.Height;
		Height = s.Height;
	}
}//End of class
}//End of namespace
