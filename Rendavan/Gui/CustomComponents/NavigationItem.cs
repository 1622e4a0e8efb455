/*
 * A clickable entry that acts like a push button, made of a small image label and a text label. A
 * click on either label, or a Space or Enter key press, is raised as this control's own Click
 * event. Mouse enter and leave on the control or on its labels can make the text bold for a while.
 * The focus overrides set a flag, the enter and leave overrides force a repaint, and OnPaint then
 * draws a dotted focus rectangle or paints over it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Rendavan.Util.Log;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	public class NavigationItem : System.Windows.Forms.UserControl
	{
    private RendavanLogger logger = RendavanLogger.Instance;
    
    public enum ItemImage {BULLET, HELP, EXPAND, COLLAPSE}

    private SULabel textlabel;
    private SULabel imagelabel;
    /// <summary>
    /// This holds the requested boldness. MouseIn can show bold text while leaving this false, so
    /// MouseOut can bring back the plain font.
    /// </summary>
    private bool bold = false;
    /// <summary>
    /// The focus overrides set this, and OnPaint reads it to decide between the focus rectangle and
    /// the outline that paints over it.
    /// </summary>
    private bool hasfocus = false;
    private bool drawfocus = true;
    private bool boldonmousehover = false;

		public NavigationItem()
		{
      logger.Fine("Creating Navigation Item");
      InitializeComponent();
      AdjustComponent();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
    private void InitializeComponent()
    {
      this.imagelabel = new SULabel();
      this.textlabel = new SULabel();
      this.SuspendLayout();
      // 
      // imagelabel
      // 
      this.imagelabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.imagelabel.BackColor = System.Drawing.Color.Transparent;
      this.imagelabel.Cursor = System.Windows.Forms.Cursors.Hand;
      this.imagelabel.Location = new System.Drawing.Point(0, 7);
      this.imagelabel.Name = "imagelabel";
      this.imagelabel.Size = new System.Drawing.Size(16, 16);
      this.imagelabel.TabIndex = 0;
      this.imagelabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // textlabel
      // 
      this.textlabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.textlabel.Location = new System.Drawing.Point(20, 0);
      this.textlabel.Name = "textlabel";
      this.textlabel.Size = new System.Drawing.Size(100, 30);
      this.textlabel.TabIndex = 1;
      this.textlabel.Text = "Navigation Item";
      this.textlabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // NavigationItem
      // 
      this.BackColor = System.Drawing.SystemColors.Window;
      this.Controls.Add(this.textlabel);
      this.Controls.Add(this.imagelabel);
      this.Cursor = System.Windows.Forms.Cursors.Hand;
      this.Name = "NavigationItem";
      this.Size = new System.Drawing.Size(120, 30);
      this.ResumeLayout(false);

    }
		#endregion

		#region Properties

    public override Font Font
    {
      get { return this.textlabel.Font; }
      set { this.textlabel.Font = value; }
    }

    [CategoryAttribute("Morgan Custom Properties"),
     DescriptionAttribute("Sets whether this component's text should be displayed bold or not."),
     DefaultValue(false)]
    public bool Bold
    {
      get { return this.bold; }
      // This switches between the two shared fonts from Tools, so any font set through Font is
      // replaced whenever Bold is assigned.
      set 
      { 
        this.bold = value;
        if (this.bold)
          this.textlabel.Font = Tools.BoldFont;
        else
          this.textlabel.Font = Tools.PlainFont;
      }
    }

    [CategoryAttribute("Morgan Custom Properties"),
     DescriptionAttribute("Sets the text for this navigation item."),
     DefaultValue("NavigationItem")]
    public override string Text
    {
      get { return this.textlabel.Text; }
      set 
      { 
        this.textlabel.Text = value;
        this.AccessibleName = value;
      }
    }

    [CategoryAttribute("Morgan Custom Properties"),
     DescriptionAttribute("Sets the image to be displayed by this component.")]
    public ItemImage SelectedImage
    {
      // This property is write-only. A value outside the four cases leaves the image label with no
      // image, because i stays null.
      set 
      {
        Image i = null;
        switch (value)
        {
          case ItemImage.BULLET:
            i = ResourceManager.Bullet;
            break;
          case ItemImage.HELP:
            i = ResourceManager.Help;
            break;
          case ItemImage.EXPAND:
            i = ResourceManager.Expand;
            break;
          case ItemImage.COLLAPSE:
            i = ResourceManager.Collapse;
            break;
          default:
            break;
        }

        this.imagelabel.Image = i;
      }
    }

    [CategoryAttribute("Morgan Custom Properties"),
     DescriptionAttribute("Sets whether this component should display a focus rectangle or not."),
     DefaultValue(true)]
    public bool DrawFocus
    {
      get { return this.drawfocus; }
      set { this.drawfocus = value; }
    }

    [CategoryAttribute("Morgan Custom Properties"),
     DescriptionAttribute("Sets whether this component should get bold on mouse hover or not."),
     DefaultValue(false)]
    public bool BoldOnMouseHover
    {
      get { return this.boldonmousehover; }
      set { this.boldonmousehover = value; }
    }

    [CategoryAttribute("Morgan Custom Properties"),
     DescriptionAttribute("Sets whether this component's text should be displayed bold or not"),
     DefaultValue(typeof(Cursor))]
    public Cursor CursorType
    {
      get { return this.Cursor; }
      set
      {
        this.textlabel.Cursor = value;
        this.imagelabel.Cursor = value;
        this.Cursor = value;
      }
    }

    [CategoryAttribute("Morgan Custom Properties"),
     DescriptionAttribute("Sets whether this component should be displayed and enabled, or not"),
     DefaultValue(true)]
    public bool ShowEnabled
    {
      // This property is write-only. A hidden item is also disabled, so UserClick's Enabled check
      // ignores clicks on it.
      set 
      {
        this.Enabled = value;
        this.Visible = value;
      }
    }

		#endregion

		#region Overrides
    protected override void OnGotFocus(EventArgs e)
    {
      hasfocus = true;
    }

    protected override void OnLostFocus(EventArgs e)
    {
      hasfocus = false;
    }

    /// <summary>
    /// Invalidate makes OnPaint redraw using the hasfocus value that the focus overrides keep.
    /// </summary>
    protected override void OnEnter(EventArgs e)
    {
      // Force the redraw
      Invalidate();
    }

    protected override void OnLeave(EventArgs e)
    {
      // Force the redraw
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint (e);

      if (drawfocus)
      {
        Rectangle r = this.ClientRectangle;
        // This shrinks the rectangle by two pixels on each side. For example, a 120x30 client area
        // becomes 116x26 at (2,2).
        r.Inflate(-2, -2);
        if (hasfocus)
          ControlPaint.DrawFocusRectangle(e.Graphics, r);
        else
          e.Graphics.DrawRectangle(new Pen(this.BackColor, 1), r);
      }
    }
		#endregion

		#region Private Methods

    private void AdjustComponent()
    {
      logger.Fine("Adjusting Navigation Item");
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.imagelabel.Image = ResourceManager.Bullet;

      // The labels fill most of the control, so their mouse and click events go to the same
      // handlers as the control's own.
      this.MouseEnter += new EventHandler(MouseIn);
      this.MouseLeave += new EventHandler(MouseOut);
      this.textlabel.MouseEnter += new EventHandler(MouseIn);
      this.textlabel.MouseLeave += new EventHandler(MouseOut);
      this.textlabel.Click += new EventHandler(this.UserClick);
      this.imagelabel.MouseEnter += new EventHandler(MouseIn);
      this.imagelabel.MouseLeave += new EventHandler(MouseOut);
      this.imagelabel.Click += new EventHandler(this.UserClick);
      this.KeyDown += new KeyEventHandler(this.KeyWasPressed);
    }

    /// <summary>
    /// This only acts when the control is enabled. It takes focus so the focus rectangle shows,
    /// then raises this control's Click with the original arguments.
    /// </summary>
    private void UserClick(object sender, EventArgs args)
    {
      if (this.Enabled)
      {
        this.Focus();
        this.InvokeOnClick(this, args);
      }
    }

    private void KeyWasPressed(object sender, KeyEventArgs args)
    {
      // KeyData includes modifier keys, so Shift+Space or Ctrl+Enter does not match.
      if (args.KeyData.Equals(Keys.Space) || args.KeyData.Equals(Keys.Enter))
        this.InvokeOnClick(this, EventArgs.Empty);
    }

    private void MouseIn(object sender, EventArgs e)
    {
      // When bold is false, the Bold setter shows the bold font and the flag is reset afterwards.
      // For example, MouseIn shows bold while bold stays false, and MouseOut then assigns Bold =
      // false to bring back the plain font.
      if (this.boldonmousehover)
        if (!bold)
        {
          Bold = true;
          bold = false;
        }
        else
          Bold = true;
    }

    private void MouseOut(object sender, EventArgs e)
    {
      // This reapplies the stored state, bringing back the font that was shown before the pointer
      // entered.
      if (this.boldonmousehover)
        Bold = bold;
    }
		#endregion
	}
}
