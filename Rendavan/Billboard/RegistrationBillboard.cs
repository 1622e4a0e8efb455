/*
 * Billboard shown during registration that starts the registration tool when clicked and waits for
 * it to finish. After the tool exits, AfterRegisterToolExit moves BillboardManager back to the
 * requested step, unless the environment still requires registration. A separate group of private
 * helpers collects SMBIOS data through a native library into an XML file, parses it, and stores
 * machine type, brand, model and serial number under a MachineInfo registry key.
 * IsRegistryKeysExist reports whether all four values are already present.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.IO;
using Rendavan.Util.Log;
using Telrevex.Util;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Egather;
using Microsoft.Win32;

namespace Rendavan.Billboard
{
	public class RegistrationBillboard : Billboard
	{
		/// <summary>
		/// The executable started on click, located under the install directory.
		/// </summary>
		private string regCmd = EnvironmentManager.InstallDirectory + @"\TvsuRegistration\RendavanRegistration.exe";
		public RegistrationBillboard()
			:base()
		{
		}

        public override void _OnClick()
        {
            Cursor curCursor;
            // The wait cursor is shown only while the process starts. The finally block restores
            // the previous cursor even when Process.Start throws, and that exception is not caught
            // here.
            lock (this)
            {
                curCursor = BillboardManager.Instance.BillboardControl.Cursor;
                try
                {
                    BillboardManager.Instance.BillboardControl.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    clickProc = Process.Start(regCmd);
                }
                finally
                {
                    BillboardManager.Instance.BillboardControl.Cursor = curCursor;
                }
            }
            // Process.Start can return null, and in that case nothing waits.
            if (clickProc != null && !clickProc.HasExited)
            {
                try
                {
                    // Waits until the tool's message loop is idle so that its main window handle
                    // exists before it is brought to the front. A tool without a GUI makes this
                    // call throw, and the catch logs it.
                    clickProc.WaitForInputIdle();
                    if (clickProc != null && clickProc.MainWindowHandle != IntPtr.Zero)
                        Win32Api.SetFrontWindow(clickProc.MainWindowHandle);
                    // Polls once a second. If Billboard.Exited ends the wait early, the process
                    // has not exited, so the step is not changed.
                    while (!clickProc.HasExited && !Billboard.Exited)
                        Thread.Sleep(1000);
                    if (clickProc != null && clickProc.HasExited)
                        AfterRegisterToolExit();
                }
                catch (Exception ex)
                {
                    Rendavan.Util.Log.RendavanLogger.Instance.Warning("Click on billboard exception is occured " + ex.Message);
                }
            }
        }

		/// <summary>
		/// If the registration flag is still set, nothing changes, because the Step setter would
		/// force REGISTERING anyway. Otherwise the remembered TobeStep becomes the shown step.
		/// </summary>
		public void AfterRegisterToolExit()
		{
			if (!EnvironmentManager.Instance.RegistrationBillboard)
				BillboardManager.Instance.Step = BillboardManager.Instance.TobeStep;
		}

        /// <summary>
        /// True only when the key exists and Brand, Type, MTM and SerialNumber are all non-empty
        /// strings. A value of another registry type becomes null through the as cast and counts as
        /// missing, and any exception returns false.
        /// </summary>
        private bool IsRegistryKeysExist()
        {
            try
            {
                RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\MachineInfo");
                if (rootKey == null)
                    return false;
                string str = null;
                str = rootKey.GetValue(@"Brand", null) as string;
                if (str == null || str.Length == 0)
                    return false;
                str = rootKey.GetValue(@"Type", null) as string;
                if (str == null || str.Length == 0)
                    return false;
                str = rootKey.GetValue(@"MTM", null) as string;
                if (str == null || str.Length == 0)
                    return false;
                str = rootKey.GetValue(@"SerialNumber", null) as string;
                if (str == null || str.Length == 0)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Rendavan.Util.Log.RendavanLogger.Instance.Warning("try to write machine info error:  " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Native export that is given the output path; the report parsed afterwards is read from
        /// that same path.
        /// </summary>
        [DllImport("smbios.dll")]
        private static extern int Execute(string outputFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Copies kehelper.dll into the collect folder, overwriting any copy already there, and
        /// adds that folder to the DLL search path before calling the native Execute. If the source
        /// DLL is missing, the method returns without changing anything. The XML is deleted only
        /// after the registry write, so an exception anywhere is logged and leaves the file in
        /// place.
        /// </summary>
        private void CreateRegistryKeys()
        {
            try
            {
                string installDir = EnvironmentManager.InstallDirectory;
                string srcFile = Path.Combine(installDir, @"egather\kehelper.dll");
                string destFile = Path.Combine(installDir, @"egather\local\collect\kehelper.dll");
                string outputXml = Path.Combine(installDir, @"smbios.xml");
                if (!File.Exists(srcFile))
                    return;
                File.Copy(srcFile, destFile, true);
                string destDir = Path.Combine(installDir, @"egather\local\collect\");
                SetDllDirectory(destDir);
                Execute(outputXml);
                Rendavan.Egather.EgatherParser xmlDoc = new EgatherParser(outputXml);
                // Type comes from the enclosure section. Serial, model (Product Name) and the
                // brand inputs (Manufacturer and Version) come from the first entry of the system
                // section.
                string type = xmlDoc.GetStr("SMBIOS INFORMATION", "System Enclosure Information", "1", "Type");
                string sn = xmlDoc.GetAsc("SMBIOS INFORMATION", "System Information", "1", "Serial Number");
                string mtm = xmlDoc.GetAsc("SMBIOS INFORMATION", "System Information", "1", "Product Name");
                string manufacturer = xmlDoc.GetAsc("SMBIOS INFORMATION", "System Information", "1", "Manufacturer");
                string productName = xmlDoc.GetAsc("SMBIOS INFORMATION", "System Information", "1", "Version");
                WriteToRegistry(type, sn, mtm, manufacturer, productName);
                File.Delete(outputXml);
            }
            catch (Exception ex)
            {
                Rendavan.Util.Log.RendavanLogger.Instance.Warning("parse xmlbios.xml error:  " + ex.Message);
            }
        }

        private void WriteToRegistry(string type, string sn, string mtm, string manufacturer, string productName)
        {
            try
            {
                // Opens the key for writing and creates MachineInfo under the vendor key when it
                // does not exist yet.
                RegistryKey regMachineInfo = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\MachineInfo", true);
                if (regMachineInfo == null)
                    regMachineInfo = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra", true).CreateSubKey(@"MachineInfo");
                // MTM and serial are stored in upper case. An exception here is logged and skips
                // the later writes, keeping the values already set.
                regMachineInfo.SetValue(@"MTM", mtm.ToUpper());
                regMachineInfo.SetValue(@"SerialNumber", sn.ToUpper());
                WriteType(regMachineInfo, type);
                WriteBrand(regMachineInfo, manufacturer, productName);
                regMachineInfo.Close();
            }
            catch (Exception ex)
            {
                Rendavan.Util.Log.RendavanLogger.Instance.Warning("Write registry error:  " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the MachineType number as a string. "notebook" in any letter case gives "0"
        /// (Laptop); null, empty or any other value gives "1" (Desktop).
        /// </summary>
        private void WriteType(RegistryKey key, string type)
        {
            try
            {
                string strType = null;
                if (type == null || type.Length == 0)
                    strType = ((int)MachineType.Desktop).ToString();
                else if (type.ToLower() == @"notebook")
                    strType = ((int)MachineType.Laptop).ToString();
                else
                    strType = ((int)MachineType.Desktop).ToString();
                key.SetValue(@"Type", strType);
            }
            catch (Exception ex)
            {
                Rendavan.Util.Log.RendavanLogger.Instance.Warning("Write Type to registry error:  " + ex.Message);
            }
        }
        /// <summary>
        /// Stores brand codes as strings. A non-empty manufacturer other than the vendor's own
        /// gives OEM "2". The vendor's own gives Think "0" when the Version text contains either
        /// product-line name, and "1" otherwise. An empty manufacturer falls through to OEM "2".
        /// </summary>
        private void WriteBrand(RegistryKey key, string manufacturer, string productName)
        {
            try
            {
                string strbrand = null;
                if (manufacturer != null && manufacturer.Length > 0 && manufacturer.ToUpper() != @"EVRITRA")
                    strbrand = ((int)MachineBrand.OEM).ToString();
                else if (manufacturer.ToUpper() == @"EVRITRA")
                    if (productName.ToUpper().IndexOf(@"THINKPAD") > -1 || productName.ToUpper().IndexOf(@"THINKCENTER") > -1)
                        strbrand = ((int)MachineBrand.Think).ToString();
                    else
                        strbrand = ((int)MachineBrand.Evritra).ToString();
                else
                    strbrand = ((int)MachineBrand.OEM).ToString();

                key.SetValue(@"Brand", strbrand);
            }
            catch (Exception ex)
            {
                Rendavan.Util.Log.RendavanLogger.Instance.Warning("Write Brand to registry error:  " + ex.Message);
            }
        }
    }
}
