/*
 * Draws a horizontal row of circles that works as a progress bar, filling circles from the left in
 * proportion to the value within the min to max range. The constructor enables double-buffered
 * user painting. Every Invalidate, whether from a new value, new settings or a size change, then
 * leads to a full redraw in OnPaint, which also fixes the control height to one ball plus two
 * pixels.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// This class load ImageBalls Effect.
	/// </summary>
	public class ProgressBalls : Panel
	{
        private RendavanLogger logger = RendavanLogger.Instance;

        private int val = 0;
        private int max = 100;
        private int min = 0;
        private int balldia = 12;
        private int ballspacing = 3;

		public ProgressBalls()
		{
			logger.Fine("Creating Progress Balls");
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			this.AccessibleRole = AccessibleRole.ProgressBar;
			this.BackColor = System.Drawing.SystemColors.Window;
            this.Size = new System.Drawing.Size(400, 12);
		}
        
		/// <summary>
		/// Sets or gets the current progress value.
		/// </summary>
		[DefaultValue(0),
		 Category("Dana Custom Properties"),
		 Description("Sets or gets the current progress value.")
		]
        public int ProgressValue 
        {
            get { return val; }
            set
            {
                // Any value outside min to max, including one below min, is logged and stored as
                // max, so the bar shows full.
                if (value <= max && value >= min)
                {
                    val = value;
                    this.Invalidate();
                }
                else
                {
                    logger.Info("Error setting value: Min>" + min + ", Max>" + max + ", Value>" + value);
                    val = max;
                    this.Invalidate();
                }
            }
        }

		/// <summary>
		/// Start Painting the component.
		/// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
			logger.Finest("Progress Balls Repainting");
            
			Graphics g = e.Graphics;
            
			int rw = this.Size.Width;
			// Forces the height to fit one row of balls; if this changes the height, SizeChanged
			// triggers another repaint.
			this.Size = new System.Drawing.Size(rw, balldia+2);
			
			// With width 400, diameter 12 and spacing 3: (400+3-4)/15 = 26 balls, area
			// 26*12+4+25*3 = 391, so StartX = (400-391)/2+2 = 6, which centres the row.
			int NoofBalls = (rw + ballspacing - 4) / (balldia + ballspacing);
			int BallArea = NoofBalls * balldia + 4;
			if (NoofBalls > 1)
				BallArea = BallArea + ((NoofBalls - 1) * ballspacing);
			int StartX = ((rw - BallArea) / 2) + 2;
			int StartY = 1;

			// Integer division rounds down, and max must exceed min because their difference is
			// the divisor; value 50 of 0 to 100 over 26 balls gives 13 full balls.
			int FillBalls = ((val - min) * NoofBalls) / (max - min);
            bool halfFilled = ((val - min) % (max - min) == 0) ? false : true;

			Pen p;            
			for (int l = 0; l<NoofBalls; l++)
            {
				// Balls before FillBalls take the border colour and balls after it the empty
				// colour. Ball FillBalls itself takes the fill colour whenever the value is not an
				// exact multiple of the range.
				if (l < FillBalls)
					p = new Pen(ResourceManager.ProgressBallsBorderColor);
				else if (l > FillBalls)
                    p = new Pen(ResourceManager.ProgressBallsEmptyColor);
                else
                {
                    if (halfFilled)
                        p = new Pen(ResourceManager.ProgressBallsFillColor);
                    else
                        p = new Pen(ResourceManager.ProgressBallsBorderColor);
                }
				g.FillEllipse(p.Brush,(l*(balldia + ballspacing)) + StartX, StartY, balldia - 1, balldia - 1);
				p = new Pen(ResourceManager.ProgressBallsBorderColor);
				g.DrawEllipse(p, (l * (balldia + ballspacing)) + StartX, StartY, balldia - 1, balldia - 1);
			}

            base.OnPaint(e);
        }

		/// <summary>
		/// Sets the required behaviour default member
		/// </summary>
		private void AdjustComponent()
		{
			logger.Fine("Adjusting Progress Balls");

			this.SetStyle( ControlStyles.DoubleBuffer, true);
			this.SetStyle( ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle( ControlStyles.UserPaint, true);
			this.SizeChanged += new EventHandler(Repaint);
		}

		private void Repaint(object sender, EventArgs e)
		{
            this.Invalidate();		//repaint
		}

		/// <summary>
		/// Sets the properties or member of the component
		/// </summary>
		public void SetDefaultValues(int v, int mx, int mn, int dia, int spc)
		{
			logger.Fine("Setting Default Values To Progress Balls");

			// Values are stored as given, with no range check against min and max.
			val = v;
			max = mx;
			min = mn;
			balldia = dia;
			ballspacing = spc;

			this.Invalidate();
		}
	}
}
