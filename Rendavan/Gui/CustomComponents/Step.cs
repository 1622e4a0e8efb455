/*
 * Panel that shows one navigation step as a 16-pixel status image beside a text label. Font, Text
 * and Bold all pass through to the text label. The write-only Image property maps a StepImage
 * value to a status picture from ResourceManager and repaints the image label. Each creation and
 * each image change is logged through the shared RendavanLogger.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// Step
	//
	////////////////////////////////////////////////////////////
    public class Step : Panel {
	    private RendavanLogger logger = RendavanLogger.Instance;
	    /// <summary>
	    /// Holds the last Bold value only; the label's font is the real state, and setting Font
	    /// directly does not change this flag.
	    /// </summary>
	    private bool bold = false;
	    
	    public Step() {
		    logger.Fine("Creating Step");
		    InitializeComponent();
	    }

	    ////////////////////////////////////////////////////////////
	    /// <summary> 
	    /// Required method for Designer support - do not modify 
	    /// the contents of this method with the code editor.
	    /// </summary>
	    private void InitializeComponent() {
		    imagelabel = new SULabel();
		    textlabel = new SULabel();
		    SuspendLayout();
		    // 
		    // imagelabel
		    // 
		    imagelabel.Anchor = ((AnchorStyles) (AnchorStyles.Left));
		    imagelabel.Location = new System.Drawing.Point(0, 7);
		    imagelabel.Name = "imagelabel";
		    imagelabel.Size = new System.Drawing.Size(16, 16);
		    imagelabel.TabIndex = 0;
		    imagelabel.TextAlign = ContentAlignment.MiddleLeft;
		    // 
		    // textlabel
		    // 
		    textlabel.Anchor = ((AnchorStyles) ((((AnchorStyles.Top | AnchorStyles.Bottom) 
			    | AnchorStyles.Left) | AnchorStyles.Right)));
		    textlabel.Location = new System.Drawing.Point(20, 0);
		    textlabel.Name = "textlabel";
		    textlabel.Size = new System.Drawing.Size(100, 30);
		    textlabel.TabIndex = 1;
		    textlabel.Text = "Navigation Item";
		    textlabel.TextAlign = ContentAlignment.MiddleLeft;
		    // 
		    // Step
		    // 
		    BackColor = System.Drawing.SystemColors.Window;
		    Controls.Add(textlabel);
		    Controls.Add(imagelabel);
		    Name = "Step";
		    Size = new System.Drawing.Size(120, 30);
		    ResumeLayout(false);

	    }

	    ////////////////////////////////////////////////////////////
	    #region [....] members 

	    public enum StepImage {
		    EMPTY,
		    PROCESSING,
		    DONE,
		    FAILED,
		    CANCELING,
		    CLOSING
	    }

	    // Overriden so we can set the custom font for the textlabel.
	    public override Font Font {
		    // Reads and writes the text label's font, not the panel's, so the image label keeps
		    // its own font.
		    get { 
			    return textlabel.Font;
		    }
		    set {
			    textlabel.Font = value;
		    }
	    }

	    [Category("Morgan Custom Properties"), 
	    DefaultValue(false),
	    Description("Sets whether this component's text should be displayed " 
				    + "bold or not.")]
	    public bool Bold {
		    get { return bold; }
		    // True selects Tools.BoldFont and false selects Tools.PlainFont, replacing any font
		    // set earlier through Font.
		    set {  
			    bold = value; 
			    // If value is true, set to Bold font.
			    if (bold)
				    textlabel.Font = Tools.BoldFont; 
			    // else set to Plain font.
			    else
				    textlabel.Font = Tools.PlainFont;
		    }
	    }

	    // Overriden so designer can show this property under a specific category
	    // It just sets the Text property of the lable
	    [DefaultValue("StepText"),
	    Description("Sets the text for this navigation item."),
	    Category("Morgan Custom Properties")]
	    public override string Text {
		    get { return textlabel.Text; }
		    set { textlabel.Text = value; }
	    }

	    [Category("Morgan Custom Properties"),
	    Description("Sets the image to be displayed by this component.")]
	    public StepImage Image { 
		    // A value with no case, such as EMPTY, leaves img null and so removes the current
		    // picture; Invalidate then makes the label repaint.
		    set { 
			    logger.Info("Setting " + value + " status.");
			    Image img = null;
			    switch(value) {
				    case StepImage.PROCESSING:
					    img = ResourceManager.ProcessingStatus;
					    break;
				    case StepImage.DONE:
					    img = ResourceManager.DoneStatus;
					    break;
				    case StepImage.FAILED:
					    img = ResourceManager.FailedStatus;
					    break;
				    case StepImage.CANCELING:
					    img = ResourceManager.CancelingStatus;
					    break;
				    case StepImage.CLOSING:
					    img = ResourceManager.ClosingStatus;
					    break;
			    }
			    imagelabel.Image = img;
			    imagelabel.Invalidate();
		    }
	    }

	    private SULabel textlabel;
	    private SULabel imagelabel;
	    #endregion
    }
}
