using System;
using System.Xml.XPath;
using System.Text;
using Rendavan.Egather.Exceptions;
using Rendavan.Util.Log;
using Telrevex.Util.Log;


namespace Rendavan.Egather
{
    /// <summary>
    /// Reads values from the gatherer's XML output, which is loaded once in the constructor. Cells
    /// are ASC, HEX, DEC or STR elements with an ID attribute, inside ROW, TABLE and SECTION
    /// elements that are matched by their ID.
    /// </summary>
    public class EgatherParser
    {
        public class DriverInformation
        {
            private string serviceName;
            private string serviceVersion;
            private string serviceDate;
            private string driverPath;

            public override string ToString()
            {
                StringBuilder buf = new StringBuilder();
                buf.Append("{ ---------------------------------Driver Info: \n");
                buf.Append("  Service Name:\t\t").Append(serviceName).Append("\n");
                buf.Append("  Service Version:\t").Append(serviceVersion).Append("\n");
                buf.Append("  Service Date:\t\t").Append(serviceDate).Append("\n");
                buf.Append("  Drive path:\t\t").Append(driverPath).Append("\n");
                buf.Append("} ");
                return buf.ToString();
            }

            public string DriverPath
            {
                get { return driverPath; }
                set { driverPath = value; }
            }
            public string ServiceDate
            {
                get { return serviceDate; }
                set { serviceDate = value; }
            }
            public string ServiceName
            {
                get { return serviceName; }
                set { serviceName = value; }
            }
            public string ServiceVersion
            {
                get { return serviceVersion; }
                set { serviceVersion = value; }
            }
        }

        private const string ASC = "ASC";
        private const string HEX = "HEX";
        private const string DEC = "DEC";
        private const string STR = "STR";

        private RendavanLogger rendavanLogger = RendavanLogger.Instance;
        XPathDocument query = null;

        public EgatherParser(String egatherFileOutput)
        {
            // XPathDocument throws here if the file is missing or is not well-formed XML. A failed
            // run therefore surfaces at construction, not on the first property read.
            query = new XPathDocument(egatherFileOutput);
        }

        public string SystemVendor
        {
            // On error this getter writes to the console instead of the logger and returns null.
            get
            {
                string systemVendor = null;

                try
                {
                    // The empty row argument matches only a ROW whose ID attribute is present and
                    // empty. A ROW without an ID attribute does not match.
                    systemVendor = GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Vendor");
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("Exception: {0}", ex.ToString());
                }
                return systemVendor;
            }
        }

        /// <summary>
        /// Returns the Machine Type and Model
        /// of the System
        /// </summary>
        public string MTM
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Model");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns the Operating System
        /// of the System
        /// </summary>
        public string OS
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "OS");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, "Exception gathering OS value.", e);
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns the Operating System Name for the machine
        /// of the System
        /// </summary>
        public string OSName
        {
            get
            {
                try
                {

                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "Name");

                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, "Exception gathering OSName value.", e);
                    return null;
                }


            }
        }
        /// <summary>
        /// Returns the Operating System
        /// Service Level of the System
        /// </summary>
        public string OSServiceLevel
        {
            get
            {
                // A missing or empty cell becomes "default". An exception yields "" rather than
                // the null the other getters return.
                string value = null;
                try
                {
                    value = GetAsc("SYSTEM SUMMARY", "Operating System", "", "Service Level");
                    if (value == "" || value == null)
                        value = "default";
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, "Exception gathering OSServiceLevel value.", e);
                    value = "";
                }

                return value;
            }
        }
        /// <summary>
        /// Returns the BIOS version of the System
        /// </summary>
        public string Bios
        {
            get
            {
                string value = null;
                try
                {
                    value = GetAsc("SMBIOS INFORMATION", "BIOS Information", "", "Version");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return value;
            }
        }
        /// <summary>
        /// Returns the BIOS release
        /// date of the System
        /// </summary>
        public string BiosDate
        {
            get
            {
                string value = null;
                try
                {
                    value = GetAsc("SMBIOS INFORMATION", "BIOS Information", "", "Release Date");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return value;
            }
        }
        /// <summary>
        /// Returns the Embeded Controller
        /// version of the System
        /// </summary>
        public string EmbededControllerVersion
        {
            get
            {
                string value = null;
                try
                {
                    // This cell is an STR element in the row with ID "EC", unlike the ASC cells in
                    // empty-ID rows read elsewhere.
                    value = GetStr("Firmware Information", "Firmware Information", "EC", "Version");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return value;
            }
        }
        /// <summary>
        /// Returns product codes displayed
        /// in the Add/Remove Program list
        /// </summary>
        public string[] AddRemoveProgramsProductCodes
        {
            get
            {
                string[] value = null;
                try
                {
                    // An empty array means no matching cells were found, while null means the
                    // lookup failed.
                    value = GetStrs("Installed Software", "Software shown by Add/Remove Programs", "Product Code");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return value;
            }
        }
        /// <summary>
        /// Returns an array of driver (service) 
        /// timestamps. Usefull to confirm that EGather ran
        /// </summary>
        public string[] DriverTimeStamps
        {
            get
            {
                string[] timestamps = null;
                try
                {
                    timestamps = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Timestamp");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return timestamps;
            }
        }
        /// <summary>
        /// Returns an array driver (service) 
        /// service names. Usefull to confirm that
        /// EGather ran
        /// </summary>
        private string[] DriverServiceNames
        {
            get
            {
                string[] serviceNames = null;

                try
                {
                    serviceNames = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Service");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return serviceNames;
            }
        }
        /// <summary>
        /// Returns an array driver (service) 
        /// service name versions. Usefull to confirm that
        /// EGather ran.
        /// </summary>
        private string[] DriverServiceVersions
        {
            get
            {
                string[] serviceNameVersion = null;
                try
                {
                    serviceNameVersion = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Version");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return serviceNameVersion;
            }
        }
        /// <summary>
        /// Returns an array driver (service) 
        /// service path. Usefull to confirm that
        /// EGather ran
        /// </summary>
        private string[] DriverPaths
        {
            get
            {
                string[] driverPaths = null;
                try
                {
                    driverPaths = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Path");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return driverPaths;
            }
        }
        /// <summary>
        /// Returns an array of driver information objects.
        /// </summary>
        public DriverInformation[] DriverInfo
        {
            get
            {
                // Only rows that have a Service cell are read, and all four fields come from the
                // same row. The per-column arrays are built independently of one another. If one
                // row lacks Version, DriverServiceVersions is one shorter and later versions line
                // up with the wrong service. Exceptions here are not caught, unlike in the other
                // getters.
                XPathNodeIterator rows = query.CreateNavigator().Select(
                    "//SECTION[@ID='DEVICE DRIVERS AND SERVICES']/TABLE[@ID='Device Drivers']/ROW[STR[@ID='Service']]");
                DriverInformation[] driverInfo = new DriverInformation[rows.Count];

                // Count is taken before iterating, and the loop stops at whichever ends first, the
                // array or the iterator. Missing Version, Path or Timestamp cells leave those
                // fields null.
                for (int i = 0; i < driverInfo.Length && rows.MoveNext(); i++)
                {
                    driverInfo[i] = new DriverInformation();
                    driverInfo[i].ServiceName = GetRowCell(rows.Current, "Service");
                    driverInfo[i].ServiceVersion = GetRowCell(rows.Current, "Version");
                    driverInfo[i].DriverPath = GetRowCell(rows.Current, "Path");
                    driverInfo[i].ServiceDate = GetRowCell(rows.Current, "Timestamp");
                }
                return driverInfo;
            }
        }

        private string GetRowCell(XPathNavigator row, string id)
        {
            // id is placed inside a single-quoted XPath literal, so it must not contain an
            // apostrophe.
            XPathNavigator cell = row.SelectSingleNode("STR[@ID='" + id + "']");
            return (cell == null) ? null : cell.Value;
        }
        /// <summary>
        /// Returns an array harddisk firmwares
        /// installed on the system
        /// </summary>
        public string[] HDDFirmware
        {
            get
            {
                string[] value = null;
                try
                {
                    value = GetAscs("IDE DEVICE INFORMATION", "IDE SMART Devices", "Firmware");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return value;
            }
        }
        /// <summary>
        /// Returns an array harddisk models
        /// installed on the system
        /// </summary>
        public string[] HDDModel
        {
            get
            {
                string[] value = null;
                try
                {
                    value = GetAscs("IDE DEVICE INFORMATION", "IDE SMART Devices", "Model");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return value;
            }
        }
        /// <summary>
        /// Returns an array of the
        /// Plug and Play ids of the system
        /// </summary>
        public string[] PnPIDs
        {
            get
            {
                string[] value = null;
                System.Collections.ArrayList PnPIDs = new System.Collections.ArrayList();

                // Plug and Play ids may be comma delimited within a single value
                string[] ids, hardwareIds;
                try
                {
                    // If GetStrs returns null, the foreach throws and the exception is logged.
                    // Whatever IDs were already collected are still returned, so a failure on
                    // CompatibleIDs still yields the hardware IDs.
                    value = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "HardwareID");

                    foreach (string s in value)
                    {
                        // Split keeps empty and untrimmed parts. "A,,B" gives "A", "" and "B", and
                        // "A, B" gives "A" and " B".
                        ids = s.Split(new Char[] { ',' });
                        foreach (string tempString in ids)
                            PnPIDs.Add(tempString);
                    }
                    value = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "CompatibleIDs");
                    foreach (string s in value)
                    {
                        hardwareIds = s.Split(new Char[] { ',' });
                        foreach (string tempString in hardwareIds)
                            PnPIDs.Add(tempString);
                    }
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, e.Message);
                }
                return (PnPIDs != null) ? (string[])PnPIDs.ToArray(typeof(System.String)) : new String[] { "" };
            }
        }
        /// <summary>
        /// Returns the CPU Address Width as a string.
        /// </summary>
        public string CPU
        {
            get
            {
                try
                {
                    // This reads the same "CPU Address Width" cell as CPUAddressWidth, not the
                    // architecture.
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Address Width");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }


        /// <summary>
        /// Returns the CPU Architecture as a string. 
        /// </summary>
        public string CPUArchitecture
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Architecture");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the CPU Address Width as a string.
        /// </summary>
        public string CPUAddressWidth
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Address Width");
                }
                catch (System.Exception e)
                {
                    rendavanLogger.Logger.Log(Level.ERROR, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the data value of a cell based on the cells Section, Table, Row & Id
        /// </summary>
        /// <param name="section">
        /// Section name of the xml egather file
        /// </param>
        /// <param name="table">
        /// Table name of the xml egather file
        /// </param>
        /// <param name="row">
        /// Row name of the xml egather file
        /// </param>
        /// <param name="id">
        /// Cell name under each row on the xml egather file
        /// </param>
        /// <param name="type">
        /// type of the cell (ASC, HEX, DEC, STR)
        /// </param>
        protected string GetSingleValue(
            string section,
            string table,
            string row,
            string id,
            string type)
        {
            try
            {
                validateArguments(section, table, row, id, type);

                // Section, table, row and id go into single-quoted XPath literals unescaped. An
                // apostrophe in any of them makes the expression invalid, and the compile throws.
                // type becomes the element name, which is why validation limits it to the four
                // constants.
                string queryString = "//SECTION[@ID='" + section + "']" +
                    "/TABLE[@ID='" + table + "']" +
                    "/ROW[@ID='" + row + "']/" + type + "[@ID='" + id + "']/.";

                XPathNavigator nav = query.CreateNavigator();
                XPathExpression xpath = nav.Compile(queryString);
                XPathNodeIterator it = nav.Select(xpath);

                // Only the first matching cell is returned, and with no match the method returns
                // null. Value is the concatenated text content of the cell element.
                while (it.MoveNext())
                {
                    XPathNavigator copy = it.Current.Clone();
                    return copy.Value.ToString();
                }
            }
            catch (System.Exception e)
            {
                rendavanLogger.Logger.Log(Level.ERROR, "Error gathering single value", e);
                // Errors are logged and then rethrown to the caller. The property getters above
                // catch them and return null.
                throw e;
            }
            return null;
        }

        /// <summary>
        /// Returns the data value of a cell based on the cells Section, Table & Id
        /// </summary>
        /// <param name="section">
        /// Section name of the xml egather file
        /// </param>
        /// <param name="table">
        /// Table name of the xml egather file
        /// </param>
        /// <param name="id">
        /// Cell name under a row on the xml egather file
        /// </param>
        /// <param name="type">
        /// type of the cell (ASC, HEX, DEC, STR)
        /// </param>
        protected string[] GetMultipleValues(
            string section,
            string table,
            string id,
            string type)
        {
            // Validation runs outside the try, so a null argument or an invalid type reaches the
            // caller. Only failures while reading values are logged and turned into null.
            validateArguments(section, table, id, type);

            // With no row ID in the query, cells from every ROW of the table are returned in
            // document order.
            string queryString = "//SECTION[@ID='" + section + "']" +
                "/TABLE[@ID='" + table + "']" +
                "/ROW/" + type + "[@ID='" + id + "']/.";

            XPathNavigator nav = query.CreateNavigator();
            XPathExpression xpath = nav.Compile(queryString);
            XPathNodeIterator it = nav.Select(xpath);
            try
            {
                // Count does not move the iterator, so the array is sized to the exact number of
                // matches before iteration starts.
                string[] values = new string[it.Count];
                int index = 0;
                while (it.MoveNext())
                {
                    XPathNavigator copy = it.Current.Clone();
                    values[index] = copy.Value.ToString();
                    index++;
                }
                return values;
            }
            catch (System.Exception e)
            {
                rendavanLogger.Logger.Log(Level.ERROR, e.Message);
            }

            return null;
        }

        /// <summary>
        /// Throws an exception when arguments are null (NullReferenceException)
        /// or the the type of argument is not valid (ArgumentException)
        /// </summary>
        private void validateArguments(
            string section,
            string table,
            string row,
            string id,
            string type)
        {
            if (section == null ||
                table == null ||
                row == null ||
                id == null ||
                type == null)
            {
                throw new NullReferenceException("Arguments cannot be null");
            }
            if (!type.Equals(ASC) &&
                !type.Equals(HEX) &&
                !type.Equals(DEC) &&
                !type.Equals(STR))
                throw new ArgumentException("Invalid type: " + type);
        }


        /// <summary>
        /// Validation for GetMultipleValues function
        /// sets the empty row to default.
        /// </summary>
        private void validateArguments(
            string section,
            string table,
            string id,
            string type)
        {
            // The empty row only satisfies the null check above. The query in GetMultipleValues
            // does not use a row ID.
            validateArguments(section, table, "", id, type);
        }
        /// <summary>
        /// Returns an ascii string value based
        /// on the parameters provided.
        /// </summary>
        public string GetAsc(string section, string table, string row, string id)
        {
            return GetSingleValue(section, table, row, id, ASC);
        }
        /// <summary>
        /// Returns a string value based
        /// on the parameters provided.
        /// </summary>
        public string GetStr(string section, string table, string row, string id)
        {
            return GetSingleValue(section, table, row, id, STR);
        }
        /// <summary>
        /// Returns an int value based
        /// on the parameters provided.
        /// </summary>
        public int GetDec(string section, string table, string row, string id)
        {
            // Returns 0 whenever conversion fails. A missing cell (null converts to 0), a
            // non-numeric value such as "1A", or one outside Int32 such as "3000000000" all give
            // 0, which cannot be told apart from a real 0. Lookup and validation errors from
            // GetSingleValue are not caught here.
            int decOut = 0;
            string value = GetSingleValue(section, table, row, id, DEC);
            try
            {
                decOut = Convert.ToInt32(value);
            }
            catch (System.Exception e)
            {
                rendavanLogger.Logger.Log(Level.ERROR, e.Message);
            }
            return decOut;
        }
        /// <summary>
        /// Returns a string value based
        /// on the parameters provided.
        /// </summary>
        public string GetHex(string section, string table, string row, string id)
        {
            // The text is returned as stored, without numeric conversion.
            return GetSingleValue(section, table, row, id, HEX);
        }
        /// <summary>
        /// Returns an array of ascii string values
        /// based on the parameters provided.
        /// </summary>
        public string[] GetAscs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, ASC);
        }
        /// <summary>
        /// Returns an array of string values
        /// based on the parameters provided.
        /// </summary>
        public string[] GetStrs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, STR);
        }
        /// <summary>
        /// Returns an array of decimal string values
        /// based on the parameters provided.
        /// </summary>
        public string[] GetDecs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, DEC);
        }
        /// <summary>
        /// Returns an array of string values
        /// based on the parameters provided.
        /// </summary>
        public string[] GetHexs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, HEX);
        }
    }
}
