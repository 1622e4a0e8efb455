/*
 * A panel for editing the settings of a scheduled update job: it fills its controls from the
 * SchedulerInfo given to the constructor and builds a fresh SchedulerInfo from them on request.
 * The constructor creates the controls, then AdjustComponent wires the event handlers, loads
 * localized texts, applies the info and lays everything out. The handlers share the fields
 * selectedradio, runondefault and firsttime, and the Enabled state of Reset serves as the
 * "changed" flag. The host attaches its save and cancel handlers through SetActions and reads
 * SchedulerInfo and ChangesMade.
 */
using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Configures the parameters for the RENDAVAN Package Scheduler
	/// </summary>
	public class ScheduleUpdates : Panel,FocusScreen
	{
		/// <summary>
		/// Compared against the trimmed, upper-cased SchedulerLock setting; a match disables the
		/// editing controls.
		/// </summary>
		private const string LOCK="LOCK";

		private RendavanLogger logger = RendavanLogger.Instance;
		private GroupBox notificationgroup;
		private SUComboBox runon;
		private SURadioButton radio1;
		private SUCheckBox includeReboot;
		private SURadioButton radio2;
		private SUButton cancel;
		private SULabel heading;
		private SUCheckBox enablescheduler;
		private SULabel runonlabel;
		private SUButton save;
		private SUButton reset;
		private SULabel frequencyText;
		private SULabel frequencylabel;
		private SULabel packagetypelabel;
		private SUComboBox packagetype;
		private SchedulerInfo schedulerinfo;
		/// <summary>
		/// True only during the UseInfo call made from AdjustComponent, so the defaults for a
		/// disabled schedule are applied once and not again on Reset.
		/// </summary>
		private bool firsttime=true;
		/// <summary>
		/// True while runon still holds its placeholder first entry; while true and the scheduler
		/// is enabled, Save stays disabled.
		/// </summary>
		private bool runondefault=true;
		/// <summary>
		/// 1 means radio1, 2 means radio2; SchedulerInfo stores it minus one as NotifyOptions.
		/// </summary>
		private int selectedradio=2;
		/// <summary>
		/// Left edge for the input controls: widest label width plus 50, computed in
		/// SetMinimumSize.
		/// </summary>
		private int defaultX=0;

		/// <summary>
		/// Constructor, gets component intialized and size adjusted
		/// </summary>
		public ScheduleUpdates(SchedulerInfo info)
		{
			schedulerinfo=info;
			InitializeComponent();
			AdjustComponent();
		}

		/// <summary>
		/// Initializes all schedule updates component
		/// </summary>
		private void InitializeComponent()
		{
			packagetype = new SUComboBox();
			packagetypelabel = new SULabel();
			frequencylabel = new SULabel();
			frequencyText = new SULabel();
			save = new SUButton();
			reset = new SUButton();
			runonlabel = new SULabel();
			enablescheduler = new SUCheckBox();
			includeReboot = new SUCheckBox();
			heading = new SULabel();
			cancel = new SUButton();
			notificationgroup = new GroupBox();
			radio2 = new SURadioButton();
			radio1 = new SURadioButton();
			runon = new SUComboBox();
			notificationgroup.SuspendLayout();
			SuspendLayout();
			// 
			// packagetype
			// 
			packagetype.Enabled=false;
			packagetype.Items.AddRange(new string[]{"Critical Updates Only","Critical and Recommended Updates"});
			packagetype.Location = new System.Drawing.Point(156, 70);
			packagetype.Name = "packagetype";
			packagetype.SelectedIndex=1;
			packagetype.Size = new System.Drawing.Size(199, 21);
			packagetype.TabIndex = 3;
			// 
			// packagetypelabel
			// 
			packagetypelabel.AutoSize = true;
			packagetypelabel.Enabled=false;
			packagetypelabel.Location = new System.Drawing.Point(35, 72);
			packagetypelabel.Name = "packagetypelabel";
			packagetypelabel.Size = new System.Drawing.Size(109, 16);
			packagetypelabel.TabIndex = 2;
			packagetypelabel.Text = "Select package type:";
			// 
			// frequencylabel
			// 
			frequencylabel.AutoSize = true;
			frequencylabel.Enabled=false;
			frequencylabel.Location = new System.Drawing.Point(35, 102);
			frequencylabel.Name = "frequencylabel";
			frequencylabel.Size = new System.Drawing.Size(92, 16);
			frequencylabel.TabIndex = 4;
			frequencylabel.Text = "Select frequencyText:";
			// 
			// frequencyText
			// 
			frequencyText.Enabled=false;
			frequencyText.Location = new System.Drawing.Point(156, 100);
			frequencyText.Name = "frequencyText";
			frequencyText.Size = new System.Drawing.Size(72, 21);
			frequencyText.TabIndex=5;
			// 
			// save
			// 
			save.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			save.Enabled=false;
			save.Location = new System.Drawing.Point(300, 360);
			save.Size = new System.Drawing.Size(90, 23);
			save.Name = "save";
			save.TabIndex = 14;
			save.Text = "Save";
			// 
			// reset
			// 
			reset.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			reset.Enabled=false;
			reset.Location = new System.Drawing.Point(200, 360);
			reset.Size = new System.Drawing.Size(90, 23);
			reset.Name = "reset";
			reset.TabIndex = 13;
			reset.Text = "Reset";
			// 
			// runonlabel
			// 
			runonlabel.AutoSize = true;
			runonlabel.Enabled=false;
			runonlabel.Location = new System.Drawing.Point(35, 162);
			runonlabel.Name = "runonlabel";
			runonlabel.Size = new System.Drawing.Size(44, 16);
			runonlabel.TabIndex = 9;
			runonlabel.Text = "Run on:";
			// 
			// enablescheduler
			// 
			enablescheduler.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
			enablescheduler.Location = new System.Drawing.Point(21, 41);
			enablescheduler.Name = "enablescheduler";
			enablescheduler.Size = new System.Drawing.Size(463, 24);
			enablescheduler.TabIndex = 1;
			enablescheduler.Text = "Enable automatic updates";
			// 
			// heading
			// 
			heading.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			heading.Location = new System.Drawing.Point(20, 15);
			heading.Name = "heading";
			heading.Size = new System.Drawing.Size(463, 23);
			heading.TabIndex = 0;
			heading.Text = "Use the following options to configure the System Update Scheduler";
			// 
			// cancel
			// 
			cancel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			cancel.Location = new System.Drawing.Point(400, 360);
			cancel.Size = new System.Drawing.Size(90, 23);
			cancel.Name = "cancel";
			cancel.TabIndex = 15;
			cancel.Text = "Cancel";
			// 
			// notificationgroup
			// 
			notificationgroup.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			notificationgroup.Controls.Add(radio2);
			notificationgroup.Controls.Add(radio1);
			notificationgroup.Controls.Add(includeReboot);
			notificationgroup.Enabled=false;
			notificationgroup.Location = new System.Drawing.Point(35, 221);
			notificationgroup.Name = "notificationgroup";
			notificationgroup.Size = new System.Drawing.Size(444, 110);
			notificationgroup.TabIndex = 12;
			notificationgroup.TabStop = false;
			notificationgroup.Text = "Notification Preferences";
			// 
			// radio2
			// 
			radio2.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			radio2.Checked = true;
			radio2.Enabled=false;
			radio2.Location = new System.Drawing.Point(15, 45);
			radio2.Name = "radio2";
			radio2.Size = new System.Drawing.Size(422, 24);
			radio2.TabIndex = 1;
			radio2.TabStop = true;
			radio2.Text = "Notify me when updates are available, but do not download or install them";
			// 
			// radio1
			// 
			radio1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			radio1.Enabled=false;
			radio1.Location = new System.Drawing.Point(15, 15);
			radio1.Name = "radio1";
			radio1.Size = new System.Drawing.Size(422, 24);
			radio1.TabIndex = 0;
			radio1.Text = "Automatically download and install updates";
			// 
			// includeReboot
			// 
			includeReboot.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			includeReboot.Enabled=false;
			includeReboot.Location = new System.Drawing.Point(35, 45);
			includeReboot.Name = "includeReboot";
			includeReboot.Size = new System.Drawing.Size(400, 24);
			includeReboot.TabIndex = 1;
			includeReboot.Text = "Include reboot updates";
			// 
			// runon
			// 
			runon.Enabled=false;
			runon.Items.AddRange(new object[]{"Sunday","Monday","Tuesday","Wednesday","Thursday","Friday","Saturday"});
			runon.Location = new System.Drawing.Point(156, 160);
			runon.Name = "runon";
			runon.SelectedIndex=1;
			runon.Size = new System.Drawing.Size(91, 21);
			runon.TabIndex = 10;
			//
			// Schedule Updates
			//
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(cancel);
			this.Controls.Add(save);
			this.Controls.Add(reset);
			this.Controls.Add(notificationgroup);
			this.Controls.Add(runon);
			this.Controls.Add(runonlabel);
			this.Controls.Add(frequencyText);
			this.Controls.Add(frequencylabel);
			this.Controls.Add(packagetype);
			this.Controls.Add(packagetypelabel);
			this.Controls.Add(enablescheduler);
			this.Controls.Add(heading);
			this.Name="Schedule Updates";
			this.Size = new System.Drawing.Size(505, 404);
			this.AutoScroll=true;
			this.AutoScrollMargin=new System.Drawing.Size(0,100);
			notificationgroup.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Call to check if the scheduler has been changes
		/// </summary>
		public bool ChangesMade
		{
			// Every edit calls EnableSaveAndReset(true) and UseInfo ends with
			// EnableSaveAndReset(false), so Reset being enabled means unsaved edits.
			get{return reset.Enabled;}
		}

		/// <summary>
		/// update type currently selected
		/// </summary>
		private SchedulerInfo.UpdateTypeEnum SelectedPackageType
		{
			get
			{
				// Index 1 maps to RECOMMENDED; any other index, including -1 for no selection,
				// maps to CRITICAL.
				if(packagetype.SelectedIndex==1)
					return SchedulerInfo.UpdateTypeEnum.RECOMMENDED;
				else return SchedulerInfo.UpdateTypeEnum.CRITICAL;
			}
			set
			{
				// Values other than these two cases leave the selection unchanged.
				switch(value)
				{
					case SchedulerInfo.UpdateTypeEnum.CRITICAL: packagetype.SelectedIndex=0;
						break;
					case SchedulerInfo.UpdateTypeEnum.RECOMMENDED: packagetype.SelectedIndex=1;
						break;
				}
			}
		}

		/// <summary>
		/// Cal to get the schedule information
		/// </summary>
		public SchedulerInfo SchedulerInfo
		{
			get
			{
				// A new object is built on each read. Frequency is fixed at 1 with key MONTHLY,
				// matching the frequencyText label.
				SchedulerInfo info=new SchedulerInfo();
				info.Enabled=enablescheduler.Checked;
				info.TypeOfUpdates=(int)SelectedPackageType;
				info.Frequency=1;
				info.FrequencyKey="MONTHLY";
				info.RunOn=runon.SelectedIndex;
				Random rand=new Random();
				// Next(1000)%23 gives 0–22 and the loop rejects 0, so the hour is 1–22; minutes
				// and seconds are 1–58. For example, 517 gives 517%23 = 11 and 517%59 = 45. Each
				// read draws a new time, so two reads can differ.
				int hour=rand.Next(1000)%23;
				while(hour==0)
					hour=rand.Next(1000)%23;
				int min=rand.Next(1000)%59;
				while(min==0)
					min=rand.Next(1000)%59;
				int sec=rand.Next(1000)%59;
				while(sec==0)
					sec=rand.Next(1000)%59;
				info.RunAt=hour.ToString("00")+":"+min.ToString("00")+":"+sec.ToString("00");
				// Maps selectedradio 1 or 2 to 0 or 1, the same values UseInfo reads back.
				info.NotifyOptions=selectedradio-1;
				info.IncludReboot=includeReboot.Checked;
				return info;
			}
		}

		/// <summary>
		/// called last to decorate and adjust scheduler components
		/// </summary>
		private void AdjustComponent()
		{
			notificationgroup.Font=Rendavan.Gui.Util.Tools.PlainFont;
			// Handlers are attached before UseInfo runs, so the values it sets raise them and
			// enable Save/Reset. UseInfo's final EnableSaveAndReset(false) clears that again.
			enablescheduler.CheckedChanged+=new EventHandler(EnableDisableComponents);
			packagetype.SelectedIndexChanged+=new EventHandler(DisableRadio);
			runon.SelectedIndexChanged+=new EventHandler(RunOnChanged);
			radio2.CheckedChanged+=new EventHandler(Radio2Selected);
			radio1.Click+=new EventHandler(Radio1Selected);
			radio2.Click+=new EventHandler(Radio2Selected);
			includeReboot.CheckedChanged+=new EventHandler(IncludeRebootChanged);
			SetNLSTexts();
			UseInfo(this,EventArgs.Empty);
			firsttime=false;
			// SetMinimumSize must come before SetDefaultLocation because it computes defaultX.
			SetMinimumSize();
			SetDefaultLocation();
			ArrangeItems();
			SizeChanged+=new EventHandler(AdjustSize);
			save.Enabled=false;
			// Reset reuses UseInfo to restore the controls from the original schedulerinfo.
			reset.Click+=new EventHandler(UseInfo);
			if(Rendavan.Environment.EnvironmentManager.Instance.SchedulerLock.Trim().ToUpper().Equals(LOCK))
				Lock_Unlock_All_Components(false);
		}

		/// <summary>
		/// Enables the components using the schedule informationFlow
		/// </summary>
		private void UseInfo(object sender,EventArgs args)
		{
			if(schedulerinfo.Enabled)
			{
				enablescheduler.Checked=true;
				// 0 selects auto-install and enables the reboot box, 1 selects notify-only; any
				// other value leaves the radios as they are.
				switch(schedulerinfo.NotifyOptions)
				{
					case 0: radio1.Checked=true;
						selectedradio=1;
						includeReboot.Checked=schedulerinfo.IncludReboot;
						includeReboot.Enabled=true;
						break;
					case 1: radio2.Checked=true;
						selectedradio=2;
						includeReboot.Enabled=false;
						break;
				}
				SelectedPackageType=(SchedulerInfo.UpdateTypeEnum)schedulerinfo.TypeOfUpdates;
				// Selecting index 1 first makes RunOnChanged remove the placeholder if it is still
				// there. After that the 28 entries are days 1–28, so RunOn 0 selects day "1" and
				// must be in 0–27.
				runon.SelectedIndex=1;
				runon.SelectedIndex=schedulerinfo.RunOn;
			}
			else
			{
				enablescheduler.Checked=false;
				// Only on first load: the placeholder at index 0 stays selected, so runondefault
				// stays true and Save cannot be pressed until a day is chosen.
				if(firsttime)
				{
					packagetype.SelectedIndex=1;
					runon.SelectedIndex=0;
					radio1.Enabled=false;
					radio2.Checked=true;
					selectedradio=2;
				}
			}
			// Clears the changed state raised by the handlers while the values were being set.
			EnableSaveAndReset(false);
		}

		/// <summary>
		/// Set scheduler txts
		/// </summary>
		private void SetNLSTexts()
		{
			heading.Text=ResourceManager.GetString("SCHEDULE_UPDATES_HEADING_TEXT");
			enablescheduler.Text=ResourceManager.GetString("ENABLE_SCHEDULER_TEXT");
			includeReboot.Text=ResourceManager.GetString("INCLUDE_REBOOT_UPDATES_TEXT");
			packagetypelabel.Text=ResourceManager.GetString("SCHEDULER_PACKAGES_TYPE_TEXT");
			// Replaces the designer items with localized ones in the same order, so index 0 stays
			// critical and index 1 recommended.
			packagetype.Items.Clear();
			packagetype.Items.AddRange(new string[]{ResourceManager.GetString("CRITICAL_UPDATES_TEXT"),ResourceManager.GetString("RECOMMENDED_UPDATES_TEXT")});
			frequencylabel.Text=ResourceManager.GetString("FREQUENCY_TEXT");
			frequencyText.Text=ResourceManager.GetString("MONTHLY_TEXT");
			runonlabel.Text=ResourceManager.GetString("RUN_ON_TEXT");
			runon.Items.Clear();
			// A placeholder followed by days 1–28. While the placeholder is present index n is day
			// n; once it is removed, index n is day n+1.
			runon.Items.AddRange(new object[] {ResourceManager.GetString("NONE_SELECTED_MONTHLY_TEXT"),"1","2","3","4","5","6","7","8","9","10","11","12","13","14","15","16","17","18","19","20","21","22","23","24","25","26","27","28"});
			notificationgroup.Text=ResourceManager.GetString("NOTIFICATION_TEXT");
			radio1.Text=ResourceManager.GetString("DOWNLOAD_AND_INSTALL_TEXT");
			radio2.Text=ResourceManager.GetString("NOTIFY_TEXT");
			reset.Text=ResourceManager.GetString("RESET_TEXT");
			save.Text=ResourceManager.GetString("SAVE_TEXT");
			cancel.Text=ResourceManager.GetString("CANCEL_TEXT");
		}

		/// <summary>
		/// Get and set minimum size for adjusting size
		/// </summary>
		private void SetMinimumSize()
		{
			enablescheduler.Size=Rendavan.Gui.Util.Tools.GetLineSize(enablescheduler);
			packagetypelabel.Size=Rendavan.Gui.Util.Tools.GetLineSize(packagetypelabel);
			// defaultX ends up as the widest of the three row labels.
			if(packagetypelabel.Width>defaultX)
				defaultX=packagetypelabel.Width;
			packagetype.Size=Rendavan.Gui.Util.Tools.GetLineSize(packagetype);
			frequencylabel.Size=Rendavan.Gui.Util.Tools.GetLineSize(frequencylabel);
			if(frequencylabel.Width>defaultX)
				defaultX=frequencylabel.Width;
			frequencyText.Size=Rendavan.Gui.Util.Tools.GetLineSize(frequencyText);
			runonlabel.Size=Rendavan.Gui.Util.Tools.GetLineSize(runonlabel);
			if(runonlabel.Width>defaultX)
				defaultX=runonlabel.Width;
			runon.Size=Rendavan.Gui.Util.Tools.GetLineSize(runon);
			defaultX+=50;
		}

		/// <summary>
		/// Adjust size of the components based on this size change
		/// </summary>
		private void AdjustSize(object sender,EventArgs args)
		{
			ArrangeItems();
		}

		/// <summary>
		/// sets default location for some components
		/// </summary>
		private void SetDefaultLocation()
		{
			packagetype.Location=new System.Drawing.Point(defaultX,0);
			frequencyText.Location=new System.Drawing.Point(defaultX,0);
			runon.Location=new System.Drawing.Point(defaultX,0);
		}

		/// <summary>
		/// Arrange the components according to the label width
		/// </summary>
		private void ArrangeItems()
		{
			// Adds each value returned by Tools.ArrangeItem to y, stacking rows downward. Labels
			// do not advance y, so each label shares a row with its input, which is placed 3
			// pixels higher.
			int y=25;
			heading.Width=Width-41;
			y+=Tools.ArrangeItem(heading,y,0);
			y+=Tools.ArrangeItem(enablescheduler,y,5);
			Tools.ArrangeItem(packagetypelabel,y);
			y+=Tools.ArrangeItem(packagetype,y-3);
			Tools.ArrangeItem(frequencylabel,y);
			y+=Tools.ArrangeItem(frequencyText,y-3);
			Tools.ArrangeItem(runonlabel,y);
			y+=Tools.ArrangeItem(runon,y-3);
			notificationgroup.Location=new System.Drawing.Point(notificationgroup.Location.X,y);
			notificationgroup.Width=Width-70;
			// Controls inside the group start below a caption-height offset.
			int y1=SystemInformation.CaptionHeight;
			radio1.Width=notificationgroup.Width-22;
			y1+=Tools.ArrangeItem(radio1,y1);
			includeReboot.Width=notificationgroup.Width-42;
			y1+=Tools.ArrangeItem(includeReboot,y1);
			radio2.Width=notificationgroup.Width-22;
			y1+=Tools.ArrangeItem(radio2,y1);
			// Fits the group to its stacked contents plus a 10-pixel margin.
			notificationgroup.Height=y1+10;
			int x=Width-cancel.Width-save.Width-reset.Width-40;
			y=Height-cancel.Height-20;
		}

		/// <summary>
		/// called when the scheduler enable/disable is selected
		/// </summary>
		private void EnableDisableComponents(object sender,EventArgs args)
		{
			bool enable=enablescheduler.Checked;
			packagetypelabel.Enabled=enable;
			packagetype.Enabled=enable;
			frequencylabel.Enabled=enable;
			frequencyText.Enabled=enable;
			runonlabel.Enabled=enable;
			runon.Enabled=enable;
			notificationgroup.Enabled=enable;
			// radio1 is left disabled here even when enabling; only DisableRadio enables it, when
			// package type index 0 is chosen.
			radio1.Enabled=false;
			radio2.Enabled=enable;
			// Unchecking the scheduler resets the choices to notify-only, no reboot and
			// recommended updates.
			if(!enable)
			{
				radio2.Checked=true;
				includeReboot.Checked=false;
				selectedradio=2;
				packagetype.SelectedIndex=1;
			}
			EnableSaveAndReset(true);
		}

		/// <summary>
		/// lock the Updater Components
		/// </summary>
		private void Lock_Unlock_All_Components(bool b)
		{
			// Passing false locks the controls, as AdjustComponent does when SchedulerLock matches
			// LOCK.
			enablescheduler.Enabled=b;
			packagetypelabel.Enabled=b;
			packagetype.Enabled=b;
			frequencylabel.Enabled=b;
			frequencyText.Enabled=b;
			runonlabel.Enabled=b;
			runon.Enabled=b;
			notificationgroup.Enabled=b;
			radio1.Enabled=b;
			radio2.Enabled=b;

		}
		/// <summary>
		/// invoked when the package type is changed
		/// </summary>
		private void DisableRadio(object sender,EventArgs args)
		{
			EnableSaveAndReset(true);
			// Critical-only (index 0) allows auto-install; recommended forces notify-only and
			// clears the reboot option.
			if(packagetype.SelectedIndex==0)
				radio1.Enabled=true;
			else
			{
				radio2.Checked=true;
				radio1.Enabled=false;
				radio1.Checked=false;
				includeReboot.Enabled=false;
				includeReboot.Checked=false;
			}
		}

		/// <summary>
		/// invoked when frequencyText changes
		/// </summary>
		private void FrequencyChanged(object sender,EventArgs args)
		{
			runon.Items.Clear();
			runon.Items.AddRange(new object[] {ResourceManager.GetString("NONE_SELECTED_MONTHLY_TEXT"),"1","2","3","4","5","6","7","8","9","10","11","12","13","14","15","16","17","18","19","20","21","22","23","24","25","26","27","28"});
			// runondefault is cleared while the placeholder is selected and then set again, so the
			// placeholder counts as unset and Save stays blocked.
			runondefault=false;
			runon.SelectedIndex=0;
			runondefault=true;
			EnableSaveAndReset(true);
			runon.Size=Rendavan.Gui.Util.Tools.GetLineSize(runon);
			runon.Invalidate();
		}

		/// <summary>
		/// invoked when runon changes
		/// </summary>
		private void RunOnChanged(object sender,EventArgs args)
		{
			// The first real day chosen removes the placeholder for good; later changes skip this
			// block.
			if(runondefault && runon.SelectedIndex!=0)
			{
				runon.Items.RemoveAt(0);
				runondefault=false;
			}
			EnableSaveAndReset(true);
		}

		/// <summary>
		/// invoked when radio1 is selected
		/// </summary>
		private void Radio1Selected(object sender,EventArgs args)
		{
			// radio1 reacts only to Click, while radio2 reacts to both Click and CheckedChanged.
			selectedradio=1;
			includeReboot.Enabled=true;
			includeReboot.Checked=true;
			EnableSaveAndReset(true);
			packagetype.Size=Rendavan.Gui.Util.Tools.GetLineSize(packagetype);
			packagetype.Invalidate();
		}

		/// <summary>
		///  invoked when include reboot is changed
		/// </summary>
		private void IncludeRebootChanged(object sender,EventArgs args)
		{
			EnableSaveAndReset(true);
		}

		/// <summary>
		/// invoked when radio2 is selected
		/// </summary>
		private void Radio2Selected(object sender,EventArgs args)
		{
			selectedradio=2;
			includeReboot.Enabled=false;
			includeReboot.Checked=false;
			EnableSaveAndReset(true);
			packagetype.Size=Rendavan.Gui.Util.Tools.GetLineSize(packagetype);
			packagetype.Invalidate();
		}

		/// <summary>
		/// enables the save and reset button
		/// </summary>
		private void EnableSaveAndReset(bool enable)
		{
			if(enable)
			{
				// While the placeholder day is still selected and the scheduler is enabled, only
				// Reset turns on. For example, ticking the enable box on a fresh screen leaves
				// Save disabled.
				if(runondefault && enablescheduler.Checked)
					save.Enabled=false;
				else
					save.Enabled=enable;
			}
			else
				save.Enabled=enable;
			reset.Enabled=enable;
		}

		/// <summary>
		/// sets focus to the enablescheduler
		/// </summary>
		public void SetFocusScreen()
		{
			enablescheduler.Focus();
		}

		/// <summary>
		/// sets save and cancel eventHandler
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
			// eh[0] handles Save and eh[1] handles Cancel, so the array needs at least two
			// entries.
			save.Click+=eh[0];
			cancel.Click+=eh[1];
		}
	}
}
