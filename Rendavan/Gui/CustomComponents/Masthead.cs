/*
 * Builds a fixed-size header panel with a text label on the left, a narrow strip at its left edge,
 * a thin strip below it, and an image pinned to the top-right corner. The constructor lays out the
 * child labels first, and then AdjustComponent colors the strips and the text with one back color
 * and loads the bold font and the image. The panel's Text and Font read and write the text label
 * directly.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
  public class Masthead : Panel
  {
    private RendavanLogger logger = RendavanLogger.Instance;
    private Label bottomgap;
    private Label leftgap;
    private Label mastheadimage;
    private SULabel mastheadtext;

    public Masthead()
    {
      logger.Fine("Creating Masthead...");
      InitializeComponent();
      // This must run after InitializeComponent because it sets properties on the labels created
      // there.
      AdjustComponent();
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.mastheadimage = new System.Windows.Forms.Label();
      this.leftgap = new System.Windows.Forms.Label();
      this.mastheadtext = new SULabel();
      this.bottomgap = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // mastheadimage
      // 
      this.mastheadimage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.mastheadimage.Location = new System.Drawing.Point(605, 0);
      this.mastheadimage.Name = "mastheadimage";
      this.mastheadimage.Size = new System.Drawing.Size(85, 39);
      this.mastheadimage.TabIndex = 0;
      // 
      // leftgap
      // 
      this.leftgap.Location = new System.Drawing.Point(0, 0);
      this.leftgap.Name = "leftgap";
      this.leftgap.Size = new System.Drawing.Size(18, 35);
      this.leftgap.TabIndex = 1;
      // 
      // mastheadtext
      // 
      this.mastheadtext.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.mastheadtext.Location = new System.Drawing.Point(18, 0);
      this.mastheadtext.Name = "mastheadtext";
      this.mastheadtext.Size = new System.Drawing.Size(587, 35);
      this.mastheadtext.TabIndex = 3;
      this.mastheadtext.Text = "Get New Updates";
      this.mastheadtext.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
      // 
      // bottomgap
      // 
      this.bottomgap.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.bottomgap.Location = new System.Drawing.Point(0, 35);
      this.bottomgap.Name = "bottomgap";
      this.bottomgap.Size = new System.Drawing.Size(605, 4);
      this.bottomgap.TabIndex = 2;
      // 
      // Masthead
      // 
      this.Controls.Add(this.mastheadtext);
      this.Controls.Add(this.bottomgap);
      this.Controls.Add(this.leftgap);
      this.Controls.Add(this.mastheadimage);
      this.Name = "Masthead";
      this.Size = new System.Drawing.Size(690, 39);
      this.ResumeLayout(false);

    }
    #endregion
 
    public override string Text
    {
      get { return this.mastheadtext.Text; }
      set 
      {
        logger.Finer("Setting Masthead text: " + value);
        this.mastheadtext.Text = value; 
      }
    }

    /// <summary>
    /// Setting this after construction replaces the bold font that AdjustComponent applied.
    /// </summary>
    public override Font Font
    {
	    get 
      { 
        logger.Finer("Returning Masthead text: " + this.mastheadtext.Text);
        return this.mastheadtext.Font;
      }
	    set 
      { 
        logger.Finer("Setting Masthead font: " + value);
        this.mastheadtext.Font = value; 
      }
    }

    private void AdjustComponent()
    {
      logger.Fine("Adjusting Masthead");
      this.mastheadtext.BackColor = ResourceManager.MastheadBackColor;
      this.mastheadtext.ForeColor = ResourceManager.MastheadForeColor;
      this.bottomgap.BackColor = ResourceManager.MastheadBackColor;
      this.leftgap.BackColor = ResourceManager.MastheadBackColor;
      this.mastheadtext.Font = Tools.BoldFont;
      this.mastheadimage.Image = ResourceManager.Masthead;
    }
  }
}
