/*
 * Loads an XML rules package into a tree of Node objects and evaluates that tree against the local
 * machine, then writes or logs the annotated result. Start parses the file with XPath, takes the
 * Package id for the root and calls CreatTree. CreatTree recurses element by element and gives
 * repeated rule elements positional XPath indexes, so each recursive query reaches only one of
 * them. EvaluateNode then walks the tree depth first, dispatching on each node's Type either to
 * logical combinators or to detection helpers (egather, registry and non-egather methods, plus two
 * external executables), and stores a Status and its text in Eval on each node. WriteFile,
 * ShowTree and both LogIt overloads render the tree through the root, and EvaluateNode's
 * external-detection path resolution reads the file path, so all of them rely on Start having run
 * first. The document, file path and tree are instance state, while the egather parser is static
 * and shared by every instance.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml.XPath;

using Rendavan.Egather;
using Rendavan.Engine;
using Rendavan.Environment;

namespace Rendavan.Gur
{
    /// <summary>
    /// Builds and evaluates one rules tree at a time; each Start on an existing file replaces the
    /// document, file path and root held by the instance.
    /// </summary>
    public class GurDebugger
    {
        /// <summary>
        /// Root of the parsed tree. Only Start assigns it, and only when the file exists; ShowTree,
        /// WriteFile and LogIt() read it, so it stays null or keeps the previous tree otherwise.
        /// </summary>
        public Node root;

        /// <summary>
        /// Shared logger instance, used for missing-file notices, the whole-tree dump in LogIt()
        /// and failed runs of the external tools in EvaluateNode.
        /// </summary>
        static Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;


        // Document XML
        private XPathDocument doc;


        // Egahter parser
        private static Rendavan.Egather.EgatherParser parser;

        // Egather detection methods
        private EgatherDetectionMethods edm;


        // File to parse
        private String file = null;

        //Rdm object
        private RegistryDetectionMethods rdm = new RegistryDetectionMethods();


        /// <summary>
        /// Stores the parser in the static field, so constructing another instance replaces the
        /// parser that every existing instance uses; EvaluateNode passes it to each new
        /// EgatherDetectionMethods it creates.
        /// </summary>
        public GurDebugger(Rendavan.Egather.EgatherParser Parser)
        {
            // Egather parser
            parser = Parser;
        }

        /// <summary>
        /// Property to get/set an egather parser. 
        /// </summary>
        public Rendavan.Egather.EgatherParser Parser
        {
            // Reads and writes the same static field as the constructor, so a value set here is
            // seen by all instances.
            get
            {
                return parser;
            }
            set
            {
                parser = value;
            }
        }

        /// <summary>
        /// Parses the XML file, builds the root from the Package id and attaches the children built
        /// by CreatTree; a missing file is only logged, and doc and root keep their earlier values.
        /// </summary>
        public void Start(String filePath)
        {
            // Kept for WriteFile, which derives the output name from it, and for
            // _ExternalDetection evaluation, which falls back to this file's directory.
            file = filePath;

            FileInfo xmlFile = new FileInfo(file);

            // FileInfo.Exists is false both for a missing path and for a directory, so either case
            // goes to the log branch instead of letting XPathDocument throw.
            if (xmlFile.Exists)
            {
                // The whole document is loaded once and kept in doc; every query that CreatTree
                // issues through GetMultipleValues runs against it.
                doc = new XPathDocument(file);
                // "/Package" matches only when the document element is named Package, so there is
                // at most one match; otherwise id keeps its empty initial value.
                String param = "/Package";
                XPathNavigator nav = doc.CreateNavigator();
                XPathExpression expr = nav.Compile(param);
                XPathNodeIterator iterator = nav.Select(expr);
                string id = "";

                while (iterator.MoveNext())
                {
                    // The namespace declared for the prefix "id" is used as the attribute
                    // namespace; GetNamespace returns an empty string when no such prefix exists,
                    // which matches an unprefixed id attribute. A missing attribute gives an empty
                    // string.
                    id = iterator.Current.GetAttribute("id", iterator.Current.GetNamespace("id"));
                }

                // The root's children come from CreatTree rather than from a query on this node,
                // so the root itself never receives a NodeValue.
                root = new Node(id, "Package");

                Console.WriteLine("\nNode Id: " + root.Id + "\n");

                // Rules vector to save the number of rules by node type. 
                int[] rules = new int[22];
                // Create the hyerarchy three
                Node[] sons = CreatTree("/*", 0, ref rules);
                for (int i = 0; i < sons.Length; i++)
                {
                    root.AddSon(sons[i]);
                }
            }
            else
            {
                // Nothing is thrown, so a caller such as Main goes on to WriteFile with whatever
                // root already exists.
                logger.Info("File " + file + " doesn't exist");
            }
        }

        /**
         * This method creates the hyerarchy three by node type. Starting from root and then looking for the root children and so on. 
         */
        private Node[] CreatTree(String xPath, int it, ref int[] rulesP)
        {
            // Maps each indexable element name to its counter slot. Names outside this table, such
            // as DetectInstall or leaf names like Level, get no positional index, so their paths
            // match every same-named sibling.
            Hashtable hash = new Hashtable(52, 0.5f);
			
            // Building a hash table for the node type
            hash.Add("And", 0);
            hash.Add("Or", 1);
            hash.Add("Not", 2);
            hash.Add("_AddRemovePrograms", 3);
            hash.Add("_Bios", 4);
            hash.Add("_BiosDate", 5);
            hash.Add("_Coreq", 6);
            hash.Add("_Driver", 7);
            hash.Add("_EmbeddedControllerVersion", 8);
            hash.Add("_ExternalDetection", 9);
            hash.Add("_FileDate", 10);
            hash.Add("_FileExists", 11);
            hash.Add("_FileVersion", 12);
            hash.Add("_FreeSpace", 13);
            hash.Add("_HDD", 14);
            hash.Add("_Ioctl", 15);
            hash.Add("_MemDetect", 16);
            hash.Add("_OpticalDriveDetection", 17);
            hash.Add("_OS", 18);
            hash.Add("_OSLang", 19);
            hash.Add("_PnPID", 20);
            hash.Add("_RegistryKey", 21);
            hash.Add("_RegistryKeyValue", 22);
            hash.Add("_SupportedSystems", 23);
            hash.Add("_SystemVendor", 24);
            hash.Add("_CPUAddressWidth", 25);

            // Counters for this call's own children. Each recursive call made for a child
            // increments the slot for that child's type in this array, so same-named siblings are
            // numbered 1, 2 and so on, and the numbering restarts under every parent.
            int[] rules = new int[26];

            // get the verification type
            String type = xPath.Substring(xPath.LastIndexOf("/") + 1);
            object tmp = type;
            if (tmp != null)
                if ((tmp = hash[tmp]) != null)
                    switch ((int)tmp)
                    {
                        // "And" verifier
                        case (0):
                            rulesP[0]++;
                            xPath += "[" + rulesP[0] + "]";
                            break;

                        // "Or" verifier
                        case (1):
                            rulesP[1]++;
                            xPath += "[" + rulesP[1] + "]";
                            break;

                        // "Not" verifier
                        case (2):
                            rulesP[2]++;
                            xPath += "[" + rulesP[2] + "]";
                            break;

                        // "_AddRemovePrograms" verifier
                        case (3):
                            rulesP[3]++;
                            xPath += "[" + rulesP[3] + "]";
                            break;

                        // "_Bios" verifier
                        case (4):
                            rulesP[4]++;
                            xPath += "[" + rulesP[4] + "]";

                            break;

                        // "_BiosDate" verifier
                        case (5):
                            rulesP[5]++;
                            xPath += "[" + rulesP[5] + "]";

                            break;

                        // "_Coreq" verifier
                        case (6):
                            rulesP[6]++;
                            xPath += "[" + rulesP[6] + "]";

                            break;

                        // "_Driver" verifier
                        case (7):
                            rulesP[7]++;
                            xPath += "[" + rulesP[7] + "]";

                            break;

                        // "_EmbeddedControllerVersion" verifier
                        case (8):
                            rulesP[8]++;
                            xPath += "[" + rulesP[8] + "]";

                            break;

                        // "_ExternalDetection" verifier
                        case (9):
                            rulesP[9]++;
                            xPath += "[" + rulesP[9] + "]";

                            break;

                        // "_FileDate" verifier
                        case (10):
                            rulesP[10]++;
                            xPath += "[" + rulesP[10] + "]";

                            break;

                        // "_FileExists" verifier
                        case (11):
                            rulesP[11]++;
                            xPath += "[" + rulesP[11] + "]";

                            break;

                        // "_FileVersion" verifier
                        case (12):
                            rulesP[12]++;
                            xPath += "[" + rulesP[12] + "]";

                            break;

                        // "_FreeSpace" verifier
                        case (13):
                            rulesP[13]++;
                            xPath += "[" + rulesP[13] + "]";

                            break;

                        // "_HDD" verifier
                        case (14):
                            rulesP[14]++;
                            xPath += "[" + rulesP[14] + "]";

                            break;

                        // "_Ioctl" verifier
                        case (15):
                            rulesP[15]++;
                            xPath += "[" + rulesP[15] + "]";

                            break;

                        // "_MemDetect" verifier
                        case (16):
                            rulesP[16]++;
                            xPath += "[" + rulesP[16] + "]";

                            break;

                        // "_OpticalDriveDetection" verifier
                        case (17):
                            rulesP[17]++;
                            xPath += "[" + rulesP[17] + "]";

                            break;

                        // "_OS" verifier
                        case (18):
                            rulesP[18]++;
                            xPath += "[" + rulesP[18] + "]";

                            break;

                        // "_OSLang" verifier
                        case (19):
                            rulesP[19]++;
                            xPath += "[" + rulesP[19] + "]";

                            break;

                        // "_PnPID" verifier
                        case (20):
                            rulesP[20]++;
                            xPath += "[" + rulesP[20] + "]";

                            break;

                        // "_RegistryKey" verifier
                        case (21):
                            rulesP[21]++;
                            xPath += "[" + rulesP[21] + "]";

                            break;

                        // "_RegistryKeyValue" verifier
                        case (22):
                            rulesP[22]++;
                            xPath += "[" + rulesP[22] + "]";

                            break;

                        // "_SupportedSystems" verifier
                        case (23):
                            rulesP[23]++;
                            xPath += "[" + rulesP[23] + "]";

                            break;

                        // "_SystemVendor" verifier
                        case (24):
                            rulesP[24]++;
                            xPath += "[" + rulesP[24] + "]";
                            break;

                        // "_CPUAddressWidth" verifier
                        case (25):
                            // Every case follows the same pattern with its own slot. Slot 25 is
                            // the highest index the 26-element counter array holds, so a new type
                            // needs a table entry, a slot within that array and a matching case.
                            rulesP[25]++;
                            xPath += "[" + rulesP[25] + "]";
                            break;
                    }

            // Selects every element child of the path, indexed or not. An empty result gives an
            // empty array, which ends the recursion for this branch.
            XPathNavigator[] children = GetMultipleValues(xPath + "/*");

            // One Node per child element, in the order GetMultipleValues returns them.
            Node[] sons = new Node[children.Length];

            for (int i = 0; i < children.Length; i++)
            {
                // The child's local name is passed as both constructor arguments; the Id
                // comparisons just below expect it to be the element name.
                sons[i] = new Node(children[i].LocalName, children[i].LocalName);

                // Getting the node attributes depending on the node type
                String attr = "0";
                // Only four element kinds keep an attribute, and every other node gets "0". For a
                // listed kind whose attribute is missing, GetAttribute returns an empty string,
                // not "0".
                if (sons[i].Id.Equals("_ExternalDetection"))
                {
                    // The rc attribute is read even when the element has no attributes;
                    // EvaluateNode passes it with the command to evalExternalDetection.
                    attr = children[i].GetAttribute("rc", children[i].NamespaceURI);
                }
                else if (sons[i].Id.Equals("Date") && children[i].HasAttributes)
                {
                    // The TimeZone text of a Date child is later split on commas and each part
                    // converted with Convert.ToInt32, so a value that is empty or not a whole
                    // number makes _FileDate evaluation throw.
                    attr = children[i].GetAttribute("TimeZone", children[i].NamespaceURI);
                }
                else if (sons[i].Id.Equals("_Coreq") && children[i].HasAttributes)
                {
                    // The name attribute becomes the first argument of the _Coreq level or version
                    // check.
                    attr = children[i].GetAttribute("name", children[i].NamespaceURI);
                }
                else if (sons[i].Id.Equals("_RegistryKeyValue") && children[i].HasAttributes)
                {
                    // The type attribute decides how _RegistryKeyValue parses its expected value
                    // when its third child is neither Version nor Level.
                    attr = children[i].GetAttribute("type", children[i].NamespaceURI);
                }
                sons[i].Attribute = attr;

                it++;
                // If the node has children, then call this method to get the son's sons. This is a recursive method.
                if (children[i].HasChildren)
                {
                    Node[] sonsSons = CreatTree(xPath + "/" + children[i].LocalName, it, ref rules);

                    // Grandchildren are attached to this child; an empty result means the element
                    // holds only text and is treated as a leaf.
                    if (sonsSons.Length > 0)
                        for (int j = 0; j < sonsSons.Length; j++)
                            sons[i].AddSon(sonsSons[j]);
                    else
                    {
                        // Value is the concatenated text of the element and its descendants, which
                        // here is just the element's own text. An element with no content at all
                        // never reaches this branch and gets no NodeValue.
                        sons[i].NodeValue = children[i].Value;
                        // NodePath uses the qualified Name and carries no positional index for
                        // this element, unlike the path built for the recursive call.
                        sons[i].NodePath = xPath + "/" + children[i].Name;
                    }
                }

            }

            // The caller attaches these to its own node; the top-level call returns the document
            // element's children.
            return sons;
        }

        /**
         * This method returns a single value that match the xPath query. 
         */
        private String GetSingleValue(String xPath)
        {
            // Returns the string value of the first node matching xPath, or null when nothing
            // matches; the loop body returns on its first pass, so later matches are ignored.
            XPathNavigator nav = doc.CreateNavigator();
            XPathExpression expr = nav.Compile(xPath);
            XPathNodeIterator iterator = nav.Select(expr);
            String value = null;
            while (iterator.MoveNext())
            {
                XPathNavigator nav2 = iterator.Current.Clone();
                return nav2.Value.ToString();
            }
            return value;
        }

        /**
         * This method returns several values that match the xPath query. 
         */
        private XPathNavigator[] GetMultipleValues(String xPath)
        {
            // Collects every node matching xPath as independent navigators, in document order.
            XPathNavigator nav = doc.CreateNavigator();
            XPathExpression expr = nav.Compile(xPath);
            XPathNodeIterator iterator = nav.Select(expr);
            // The array is sized from Count before any move. With no matches Count is 0, the loop
            // never runs and an empty array is returned.
            XPathNavigator[] match = new XPathNavigator[iterator.Count];

            while (iterator.CurrentPosition < iterator.Count)
            {
                // CurrentPosition is 1-based after each MoveNext. With three matches, positions 1,
                // 2 and 3 fill slots 0, 1 and 2, and the loop stops once the position equals
                // Count.
                iterator.MoveNext();
                int pos = iterator.CurrentPosition;

                // Clone gives each stored navigator its own position; Current is moved again by
                // the next MoveNext.
                XPathNavigator nav2 = iterator.Current.Clone();

                match[pos - 1] = nav2;
            }
            return match;
        }

        /// <summary>
        /// Delegates to the root with the same two arguments that WriteFile and LogIt() use; it
        /// needs a tree already built by Start.
        /// </summary>
        public void ShowTree()
        {
            root.ShowSons(0, 2);
        }

        public void WriteFile()
        {
            // Replaces the last three characters of the path with "gur", so "rules\pkg.xml"
            // becomes "rules\pkg.gur". This overwrites the file field, so a later
            // _ExternalDetection fallback still resolves against the same directory, and a second
            // WriteFile keeps the same .gur name.
            file = file.Substring(0, file.Length - 3) + "gur";
            // append is false, so an existing output file is truncated and rewritten.
            StreamWriter sw = new StreamWriter(file, false);

            // The tree is rendered by the root with the same arguments ShowTree and LogIt() use.
            String data = root.SonsString(0, 2);
            sw.Write(data);
            // Close flushes the buffered text to disk.
            sw.Close();
        }

        /// <summary>
        /// Appends the given text, a newline and a separator line of -o- pairs to a trace file in
        /// the install directory's logs folder, so successive calls build up a list of entries.
        /// </summary>
        public void LogIt(String subTree)
        {
            String location = EnvironmentManager.InstallDirectory + "\\logs\\ApplicabilityRulesTrace.txt";

            // append is true, so earlier entries are kept. The logs folder must already exist,
            // because StreamWriter does not create directories.
            StreamWriter sw = new StreamWriter(location, true);
            sw.Write(subTree);
            sw.WriteLine();
            sw.WriteLine("-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-");
            sw.Close();
        }

        /// <summary>
        /// Sends the whole tree to the shared logger rather than the trace file, framed by "\n\r"
        /// on both sides.
        /// </summary>
        public void LogIt()
        {
            logger.Info("\n\r" + root.SonsString(0, 2) + "\n\r");
        }

        /**
         * This method is a Depth-First search method to evaluate each of the nodes in the tree.
         */
        public void EvaluateNode(Node n, bool compatible)
        {
            // Building a hash table for the node type
            Hashtable order = new Hashtable(60, 0.5f);
            // Maps each evaluable Type to a case number. The numbering differs from CreatTree's
            // index table and adds the three grouping elements DetectInstall, Dependencies and
            // SeverityOverride. A node whose Type is not a key here is left unchanged; leaf
            // children are evaluated only by their parent's case.
            order.Add("DetectInstall", 0);
            order.Add("Dependencies", 1);
            order.Add("SeverityOverride", 2);
            order.Add("And", 3);
            order.Add("Or", 4);
            order.Add("Not", 5);
            order.Add("_AddRemovePrograms", 6);
            order.Add("_Bios", 7);
            order.Add("_BiosDate", 8);
            order.Add("_Coreq", 9);
            order.Add("_Driver", 10);
            order.Add("_EmbeddedControllerVersion", 11);
            order.Add("_ExternalDetection", 12);
            order.Add("_FileDate", 13);
            order.Add("_FileExists", 14);
            order.Add("_FileVersion", 15);
            order.Add("_FreeSpace", 16);
            order.Add("_HDD", 17);
            order.Add("_MemDetect", 18);
            order.Add("_OS", 19);
            order.Add("_OSLang", 20);
            order.Add("_PnPID", 21);
            order.Add("_RegistryKey", 22);
            order.Add("_RegistryKeyValue", 23);
            order.Add("_SupportedSystems", 24);
            order.Add("_SystemVendor", 25);
            order.Add("_CPUAddressWidth", 26);

            order.Add("_Ioctl", 27);
            order.Add("_OpticalDriveDetection", 28);

            // Create an object that contains the egather detection methods.
            edm = new EgatherDetectionMethods(parser);
            // The caller must start from a grouping or rule node; each case ends by setting Status
            // and copying its text into Eval, except where noted.
            object tmp = n.Type;
            if (tmp != null)
                if ((tmp = order[tmp]) != null)
                    switch ((int)tmp)
                    {
                        // "DetectInstall" evaluator
                        case (0):
                            // Every child is evaluated with no short-circuit, so each child gets
                            // its own Status and Eval for the trace.
                            bool status = true;

                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                EvaluateNode(n.GetSons()[i], compatible);
                                if (n.GetSons()[i].Status.Equals(false))
                                {
                                    if (status)
                                        status = false;
                                }
                            }
                            // The node stores the negation of the AND of its children. Children
                            // true and false give status false and Status true; all true, or no
                            // children at all, give Status false.
                            n.Status = !status;
                            n.Eval = n.Status.ToString();
                            break;

                        // "Dependencies" evaluator
                        case (1):
                            // Plain AND of the children; with no children it is true.
                            status = true;
                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                EvaluateNode(n.GetSons()[i], compatible);
                                if (n.GetSons()[i].Status.Equals(false))
                                {
                                    if (status)
                                        status = false;
                                }
                            }
                            n.Status = status;
                            n.Eval = n.Status.ToString();
                            break;

                        // "SeverityOverride" evaluator
                        case (2):
                            // Same AND rule as Dependencies; a false child only clears status, and
                            // the loop still evaluates the remaining children.
                            status = true;
                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                EvaluateNode(n.GetSons()[i], compatible);
                                if (n.GetSons()[i].Status.Equals(false))
                                {
                                    if (status)
                                        status = false;
                                }
                            }
                            n.Status = status;
                            n.Eval = n.Status.ToString();
                            break;

                        // "And" evaluator
                        case (3):
                            // Logical AND over all children; an empty And is true.
                            status = true;
                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                EvaluateNode(n.GetSons()[i], compatible);
                                if (n.GetSons()[i].Status.Equals(false))
                                {
                                    if (status)
                                        status = false;
                                }
                            }
                            n.Status = status;
                            n.Eval = n.Status.ToString();
                            break;

                        // "Or" evaluator
                        case (4):
                            // Starts false and becomes true if any child is true. All children are
                            // still evaluated so the trace shows each one, and an empty Or is
                            // false.
                            n.Status = false;
                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                EvaluateNode(n.GetSons()[i], compatible);
                                if (n.GetSons()[i].Status)
                                    n.Status = true;
                            }
                            n.Eval = n.Status.ToString();
                            break;

                        // "Not" evaluator
                        case (5):
                            // Only the first child is evaluated and negated, and any further
                            // children are ignored; the node needs at least one child.
                            EvaluateNode(n.GetSons()[0], compatible);
                            n.Status = !n.GetSons()[0].Status;
                            n.Eval = n.Status.ToString();
                            break;

                        // "_AddRemovePrograms" evaluator
                        case (6):
                            // Each child value is first checked alone to set that child's Status,
                            // then all values are checked together in one call. The node's Status
                            // comes from that combined call, not from the children's results.
                            String[] silent = new String[n.GetSons().Length];

                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                string[] value = new string[1];
                                value[0] = n.GetSons()[i].NodeValue;

                                n.GetSons()[i].Status = edm.EvalAddRemovePrograms(value);
                                n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                silent[i] = value[0];
                            }
                            n.Status = edm.EvalAddRemovePrograms(silent);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_Bios" evaluator
                        case (7):
                            // Same per-child, then combined, pattern as _AddRemovePrograms, using
                            // the BIOS level check.
                            String[] tt = new String[n.GetSons().Length];
                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                String[] value = new String[1];
                                value[0] = n.GetSons()[i].NodeValue;

                                n.GetSons()[i].Status = edm.EvalBiosByLevel(value);
                                n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                tt[i] = value[0];
                            }
                            n.Status = edm.EvalBiosByLevel(tt);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_BiosDate" evaluator
                        case (8):
                            // Same per-child, then combined, pattern, using the BIOS date check.
                            String[] gg = new String[n.GetSons().Length];

                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                String[] value = new String[1];
                                value[0] = n.GetSons()[i].NodeValue;

                                n.GetSons()[i].Status = edm.EvalBiosDate(value);
                                n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                gg[i] = value[0];
                            }

                            n.Status = edm.EvalBiosDate(gg);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_Coreq" evaluator
                        case (9):
                            // Only the first child is used. Its Id selects a level or version
                            // comparison against the name attribute that CreatTree stored on this
                            // node.
                            String[] coreq = new String[1];
                            coreq[0] = n.GetSons()[0].NodeValue;

                            if (n.GetSons()[0].Id.Equals("Level"))
                            {
                                n.GetSons()[0].Status = Rendavan.Gur.NoEgatherDetectionMethods.evalCoreqByLevel(n.Attribute, coreq[0]);
                            }
                            else if (n.GetSons()[0].Id.Equals("Version"))
                            {
                                n.GetSons()[0].Status = Rendavan.Gur.NoEgatherDetectionMethods.evalCoreqByVersion(n.Attribute, coreq[0]);
                            }

                            // With an Id other than Level or Version, the child's Status is left
                            // as it was and the node copies it.
                            n.Status = n.GetSons()[0].Status;
                            n.GetSons()[0].Eval = n.Status.ToString();
                            n.Eval = n.Status.ToString();
                            break;

                        // "_Driver" evaluator
                        case (10):
                            // The first child names the driver either by File or by ServiceName;
                            // the remaining children select the comparison.
                            Node[] children = n.GetSons();

                            if (children[0].Id.Equals("File"))
                            {
                                // With three or more children, the third is the Level or Version
                                // to compare and the second is passed as the last argument.
                                // Example: children File, X, Version call
                                // EvalDriverByFileByVersion(file, version, X).
                                if (children.Length > 2)
                                {
                                    if (children[2].Id.Equals("Level"))
                                    {
                                        n.Status = edm.EvalDriverByFileByLevel(children[0].NodeValue, children[2].NodeValue, children[1].NodeValue);
                                    }
                                    else if (children[2].Id.Equals("Version"))
                                    {
                                        n.Status = edm.EvalDriverByFileByVersion(children[0].NodeValue, children[2].NodeValue, children[1].NodeValue);
                                    }
                                }
                                else
                                {
                                    // With two children, the second is the Level or Version and
                                    // null is passed as the last argument.
                                    if (children[1].Id.Equals("Level"))
                                    {
                                        n.Status = edm.EvalDriverByFileByLevel(children[0].NodeValue, children[1].NodeValue, null);
                                    }
                                    else if (children[1].Id.Equals("Version"))
                                    {
                                        n.Status = edm.EvalDriverByFileByVersion(children[0].NodeValue, children[1].NodeValue, null);
                                    }
                                }
                            }
                            else if (children[0].Id.Equals("ServiceName"))
                            {
                                if (children.Length > 2)
                                {
                                    if (children[2].Id.Equals("Level"))
                                    {
                                        n.Status = edm.EvalDriverByServiceNameByLevel(children[0].NodeValue, children[2].NodeValue, children[1].NodeValue);
                                    }
                                    else if (children[2].Id.Equals("Version"))
                                    {
                                        n.Status = edm.EvalDriverByServiceNameByVersion(children[0].NodeValue, children[2].NodeValue, children[1].NodeValue);
                                    }
                                }
                                else
                                {
                                    if (children[1].Id.Equals("Level"))
                                    {
                                        n.Status = edm.EvalDriverByServiceNameByLevel(children[0].NodeValue, children[1].NodeValue, null);
                                    }
                                    else if (children[1].Id.Equals("Version"))
                                    {
                                        n.Status = edm.EvalDriverByServiceNameByVersion(children[0].NodeValue, children[1].NodeValue, null);
                                    }
                                }
                            }


                            // Eval is refreshed even when no branch matched, so it then reflects
                            // whatever Status the node already held.
                            n.Eval = n.Status.ToString();
                            break;

                        // "_EmbeddedControllerVersion" evaluator
                        case (11):
                            // The first child's Id decides whether every child is compared by
                            // level or by version; with any other Id, Status is not reassigned.
                            String[] arrayEcs = new String[n.GetSons().Length];

                            if (n.GetSons()[0].Id.Equals("Level"))
                            {
                                for (int i = 0; i < n.GetSons().Length; i++)
                                {
                                    String[] value = new String[1];
                                    value[0] = n.GetSons()[i].NodeValue;

                                    n.GetSons()[i].Status = edm.EvalEmbeddedControllerVersionByLevel(value);
                                    n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                    arrayEcs[i] = value[0];
                                }
                                n.Status = edm.EvalEmbeddedControllerVersionByLevel(arrayEcs);
                            }
                            else if (n.GetSons()[0].Id.Equals("Version"))
                            {
                                for (int i = 0; i < n.GetSons().Length; i++)
                                {
                                    String[] value = new String[1];
                                    value[0] = n.GetSons()[i].NodeValue;

                                    n.GetSons()[i].Status = edm.EvalEmbeddedControllerVersionByVersion(value);
                                    n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                    arrayEcs[i] = value[0];
                                }
                                n.Status = edm.EvalEmbeddedControllerVersionByVersion(arrayEcs);
                            }
                            n.Eval = n.Status.ToString();
                            break;

                        // "_ExternalDetection" evaluator
                        case (12):
                            // NodeValue is a command line. The expanded form is used only to probe
                            // whether the program exists, while a keeps the unexpanded text that
                            // is finally passed on.
                            String a = n.NodeValue;
                            String currDir = "";
                            String checkDir = PathExpander.getExpandedPath(a);
                            char[] separators = { ' ' };
                            // Tokens split on spaces are joined one at a time with no space
                            // between them. The loop stops at the first accumulated prefix that
                            // exists as given or with .exe or .com added; for example, "tool /q"
                            // probes "tool", "tool.exe" and "tool.com", then "tool/q" and its
                            // variants.
                            String[] result = checkDir.Split(separators);
                            bool isFound = false;
                            foreach (String str in result)
                            {
                                currDir += str;
                                String exe = String.Format("{0}.exe", currDir);
                                String cmd = String.Format("{0}.com", currDir);
                                if (System.IO.File.Exists(currDir) ||
                                    System.IO.File.Exists(exe) ||
                                    System.IO.File.Exists(cmd))
                                {
                                    isFound = true;
                                    break;
                                }
                            }
                            
                            if (!isFound)
                            {
                                // When nothing was found, the raw command is prefixed with the
                                // rules file's directory, meaning everything up to and including
                                // the last backslash. For example, file "rules\pkg.xml" and value
                                // "check.exe" give "rules\check.exe"; a path with no backslash
                                // adds nothing. This reads the file field set by Start.
                                a = file.Substring(0, file.LastIndexOf("\\") + 1) + n.NodeValue;
                            }
                            
                            // The rc attribute captured by CreatTree is passed as the second
                            // argument.
                            n.Status = Rendavan.Gur.NoEgatherDetectionMethods.evalExternalDetection(a, n.Attribute);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_FileDate" evaluator
                        case (13):
                            // The children are the file path, the date list and an optional
                            // relation; with exactly two children the relation defaults to "EQ".
                            Node[] childrenFD = n.GetSons();
                            String filePath = childrenFD[0].NodeValue;
                            String date = childrenFD[1].NodeValue;
                            String relation = "";
                            if (childrenFD.Length > 2)
                                relation = childrenFD[2].NodeValue;
                            else if (childrenFD.Length == 2)
                                relation = "EQ";
                            // Both lists are comma-separated. The dates are trimmed, and the
                            // TimeZone attribute stored on the second child is converted to
                            // integers, so " 0, 9" gives {0, 9}. A second child that kept the
                            // default attribute "0" yields {0}.
                            String[] dateArray = date.Split(',');
                            String[] timeZoneArray = childrenFD[1].Attribute.Split(',');
                            int[] timeZonesArray =
                                new int[timeZoneArray.Length];
                            for (int f = 0; f < dateArray.Length; f++)
                                dateArray[f] = dateArray[f].Trim();
                            for (int t = 0; t < timeZoneArray.Length; t++)
                                timeZonesArray[t] =
                                    Convert.ToInt32(timeZoneArray[t].Trim());

                            n.Status = Rendavan.Gur.NoEgatherDetectionMethods.evalFileDate(filePath, relation, dateArray, timeZonesArray);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_FileExists" evaluator
                        case (14):
                            // Checks the node's own text, not its children, wrapped in a
                            // one-element array.
                            String[] fileE = new String[1];
                            fileE[0] = n.NodeValue;
                            n.Status = Rendavan.Gur.NoEgatherDetectionMethods.evalFileExists(fileE);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_FileVersion" evaluator
                        case (15):
                            Node[] childrenFileV = n.GetSons();
                            String fileName = childrenFileV[0].NodeValue;
                            String version = childrenFileV[1].NodeValue;

                            // The second child's Id selects a version or level comparison for the
                            // file named by the first child; with any other Id, Status is not
                            // reassigned.
                            if (childrenFileV[1].Id.Equals("Version"))
                                n.Status = Rendavan.Gur.NoEgatherDetectionMethods.evalFileVersionByVersion(fileName, version);
                            else if (childrenFileV[1].Id.Equals("Level"))
                                n.Status = Rendavan.Gur.NoEgatherDetectionMethods.evalFileVersionByLevel(fileName, version);

                            n.Eval = n.Status.ToString();
                            break;

                        // "_FreeSpace" evaluator
                        case (16):
                            // The amount comes from the first child and the units from the second,
                            // and the call takes the units first.
                            Node[] childrenFreeS = n.GetSons();
                            String freeSpace = childrenFreeS[0].NodeValue;
                            String units = childrenFreeS[1].NodeValue;
                            n.Status = Rendavan.Gur.NoEgatherDetectionMethods.evalFreeSpace(units, freeSpace);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_HDD" evaluator
                        case (17):
                            // The first child is the serial and the second the expected value; the
                            // second child's Id selects a version or level comparison.
                            Node[] hddNode = n.GetSons();
                            String serial = hddNode[0].NodeValue;
                            String hddValue = hddNode[1].NodeValue;
                            if (hddNode[1].Id.Equals("Version"))
                            {
                                n.Status = edm.EvalHDDByVersion(serial, hddValue);
                            }
                            else if (hddNode[1].Id.Equals("Level"))
                            {
                                n.Status = edm.EvalHDDByLevel(serial, hddValue);
                            }
                            n.Eval = n.Status.ToString();
                            break;

                        // "_MemDetect" evaluator
                        case (18):
                            // Total memory is the first child and the type the second; the call
                            // takes them in the opposite order.
                            Node[] memNode = n.GetSons();
                            String totalMemory = memNode[0].NodeValue;
                            String type = memNode[1].NodeValue;
                            n.Status = Rendavan.Gur.NoEgatherDetectionMethods.evalMemDetect(type, totalMemory);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_OS" evaluator
                        case (19):
                            // An OR computed here: Status starts false and becomes true as soon as
                            // any checked child passes, rather than coming from one combined call.
                            String[] valueOS = new String[n.GetSons().Length];

                            n.Status = false;
                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                String[] value = new String[1];
                                value[0] = n.GetSons()[i].NodeValue;
                                
                                // When compatible is set, each value is first widened by
                                // TransToCompatibleOSs into a list of patterns. A value yielding
                                // null or no patterns is skipped, so that child keeps its previous
                                // Status and Eval and cannot make the node true.
                                if (compatible)
                                {
                                    String[] valuePattern = Telrevex.Util.Wildcard.TransToCompatibleOSs(value[0]);
                                    if (valuePattern == null || valuePattern.Length == 0)
                                    {
                                        continue;
                                    }
                                    n.GetSons()[i].Status = edm.EvalOs(valuePattern);
                                }
                                else
                                    n.GetSons()[i].Status = edm.EvalOs(value);

                                // Eval and the OR are updated only for children that were actually
                                // checked.
                                n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                if (n.GetSons()[i].Status)
                                    n.Status = true;

                                valueOS[i] = value[0];
                            }
                            n.Eval = n.Status.ToString();
                            break;

                        // "_OSLang" evaluator
                        case (20):
                            // Same per-child, then combined, pattern as _AddRemovePrograms, using
                            // the OS language check.
                            String[] lang = new String[n.GetSons().Length];

                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                String[] value = new String[1];
                                value[0] = n.GetSons()[i].NodeValue;

                                n.GetSons()[i].Status = edm.EvalOsLangs(value);
                                n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                lang[i] = value[0];
                            }
                            n.Status = edm.EvalOsLangs(lang);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_PnPID" evaluator
                        case (21):
                            // Checks the node's own text, not its children, wrapped in a
                            // one-element array.
                            String[] pnpArray = new String[1];
                            pnpArray[0] = n.NodeValue;

                            n.Status = edm.EvalPnPID(pnpArray);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_RegistryKey" evaluator
                        case (22):
                            // Each key is checked alone through rdm, then all keys are checked
                            // together; the node's Status is the combined result.
                            String[] registryKeysArray = new String[n.GetSons().Length];
                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                String[] value = new String[1];
                                value[0] = n.GetSons()[i].NodeValue;
                                try
                                {
                                    n.GetSons()[i].Status = rdm.EvalRegistryKey(value);
                                    n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                    registryKeysArray[i] = n.GetSons()[i].NodeValue;
                                }
                                catch (NullReferenceException nre)
                                {
                                    // A NullReferenceException for one key marks that child false,
                                    // puts an empty string in the combined array and prints the
                                    // message, so the loop continues with the remaining keys.
                                    n.GetSons()[i].Status = false;
                                    n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                    registryKeysArray[i] = "";
                                    System.Console.WriteLine(nre.Message);
                                }
                            }
                            // The combined call runs outside the try, over all keys, including any
                            // empty strings substituted above.
                            n.Status = rdm.EvalRegistryKey(registryKeysArray);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_RegistryKeyValue" evaluator
                        case (23):
                            // The children are key path, value name and expected value. The
                            // expected value's Id selects a version or level comparison; otherwise
                            // the type attribute stored by CreatTree decides how the value is
                            // parsed for an exact comparison.
                            String path = n.GetSons()[0].NodeValue;
                            String keyName = n.GetSons()[1].NodeValue;
                            String keyValue = n.GetSons()[2].NodeValue;
                            if (n.GetSons()[2].Id.Equals("Version"))
                            {
                                n.Status = rdm.EvalRegistryValueByVersion(path, keyName, keyValue);

                            }
                            else if (n.GetSons()[2].Id.Equals("Level"))
                            {
                                n.Status = rdm.EvalRegistryValueByLevel(path, keyName, keyValue);

                            }
                            else if (n.Attribute.Equals("REG_BINARY"))
                            {
                                // REG_BINARY expects hex bytes separated by single spaces, so "0A
                                // FF" becomes {0x0A, 0xFF}; a token that is not hex or is above FF
                                // makes Convert.ToByte throw.
                                String[] stringBinArray = keyValue.Split(' ');
                                byte[] binKeyValue = new byte[stringBinArray.Length];
                                for (int i = 0; i < stringBinArray.Length; i++)
                                    binKeyValue[i] = Convert.ToByte(stringBinArray[i], 16);
                                n.Status = rdm.EvalRegistryKeyValueByValue(path, keyName, binKeyValue);
                            }
                            else if (n.Attribute.Equals("REG_DWORD"))
                            {
                                // REG_DWORD is parsed as a decimal Int32, so "16" gives 16, while
                                // a form such as "0x10" makes Convert.ToInt32 throw a
                                // FormatException.
                                int dwordKeyValue = Convert.ToInt32(keyValue);
                                n.Status = rdm.EvalRegistryKeyValueByValue(path, keyName, dwordKeyValue);
                            }
                            else if (n.Attribute.Equals("REG_SZ"))
                            {
                                // REG_SZ and REG_EXPAND_SZ are compared as the raw string.
                                n.Status = rdm.EvalRegistryKeyValueByValue(path, keyName, keyValue);
                            }
                            else if (n.Attribute.Equals("REG_EXPAND_SZ"))
                            {
                                n.Status = rdm.EvalRegistryKeyValueByValue(path, keyName, keyValue);
                            }
                            // Any other attribute, including the default "0", leaves Status as it
                            // was before Eval is refreshed.
                            n.Eval = n.Status.ToString();
                            break;

                        // "_SupportedSystems" evaluator
                        case (24):
                            // Same per-child, then combined, pattern as _AddRemovePrograms, using
                            // the supported-systems check.
                            String[] arraySS = new String[n.GetSons().Length];

                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                String[] value = new String[1];
                                value[0] = n.GetSons()[i].NodeValue;

                                n.GetSons()[i].Status = edm.EvalSupportedSystems(value);
                                n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                arraySS[i] = value[0];
                            }
                            n.Status = edm.EvalSupportedSystems(arraySS);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_SystemVendor" evaluator
                        case (25):
                            // Same per-child, then combined, pattern, using the system vendor
                            // check.
                            String[] arraySV = new String[n.GetSons().Length];

                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                String[] value = new String[1];
                                value[0] = n.GetSons()[i].NodeValue;

                                n.GetSons()[i].Status = edm.EvalSystemVendor(value);
                                n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                arraySV[i] = value[0];
                            }
                            n.Status = edm.EvalSystemVendor(arraySV);
                            n.Eval = n.Status.ToString();
                            break;
                        // "_CPUAddressWidth" evaluator
                        case (26):
                            // Same per-child, then combined, pattern, using the CPU check.
                            String[] arrayCAW = new String[n.GetSons().Length];

                            for (int i = 0; i < n.GetSons().Length; i++)
                            {
                                String[] value = new String[1];
                                value[0] = n.GetSons()[i].NodeValue;

                                n.GetSons()[i].Status = edm.EvalCPU(value);
                                n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                arrayCAW[i] = value[0];
                            }
                            n.Status = edm.EvalCPU(arrayCAW);
                            n.Eval = n.Status.ToString();
                            break;

                        // "_Ioctl" evaluator
                        case (27):
                            // With no children nothing runs, and Status and Eval keep their
                            // previous values.
                            if (n.GetSons().Length > 0)
                            {
                                string str = null;
                                for (int i = 0; i < n.GetSons().Length; i++)
                                {
                                    // Child values are joined with commas, so A and B give "A,B"
                                    // once the trailing comma is removed below; str starts as
                                    // null, and += treats null as an empty string.
                                    str += n.GetSons()[i].NodeValue;
                                    str += ",";
                                }

                                int count = int.MinValue;

                                if (str != null && str.Length > 0)
                                {
                                    // Remove last separator
                                    str = str.Remove(str.Length - 1, 1);

                                    // Runs tpisysid3.exe from the install directory with the list
                                    // as its argument and uses the return value as a bit set;
                                    // int.MinValue is treated as a failed run.
                                    count = WindowsServiceInstaller.ExecuteHideCommand(
                                        EnvironmentManager.InstallDirectory,
                                        "tpisysid3.exe",
                                        str);

                                    if (int.MinValue == count)
                                    {
                                        logger.Logger.Log(Telrevex.Util.Log.Level.SYSTEMERROR, "Return code of tpisysid3 in GurDebugger is invalid.");
                                        n.Status = false;
                                        n.Eval = n.Status.ToString();
                                        // This break leaves the switch and skips the per-child
                                        // loop, so the children keep their previous Status.
                                        break;
                                    }

                                    // Each child whose value matches a known name through
                                    // StringUtilities.Compare, with true as the last argument, is
                                    // true when the return value shares a bit with that name's
                                    // mask. For example, a return of 6 and a mask of 2 give 6 & 2
                                    // = 2, so true. Unknown names are false, and the node is true
                                    // if any child is.
                                    n.Status = false;
                                    for (int i = 0; i < n.GetSons().Length; i++)
                                    {
                                        if (Telrevex.Util.StringUtilities.Compare(
                                            n.GetSons()[i].NodeValue,
                                            Rendavan.Gur.NoEgatherDetectionMethods.GWWAN,
                                            true))
                                            n.GetSons()[i].Status = ((count & Rendavan.Gur.NoEgatherDetectionMethods.GWWAN_BITMASK) > 0);
                                        else if (Telrevex.Util.StringUtilities.Compare(
                                            n.GetSons()[i].NodeValue,
                                            Rendavan.Gur.NoEgatherDetectionMethods.TOSA,
                                            true))
                                            n.GetSons()[i].Status = ((count & Rendavan.Gur.NoEgatherDetectionMethods.TOSA_BITMASK) > 0);
                                        else if (Telrevex.Util.StringUtilities.Compare(
                                            n.GetSons()[i].NodeValue,
                                            Rendavan.Gur.NoEgatherDetectionMethods.KARAFUTO,
                                            true))
                                            n.GetSons()[i].Status = ((count & Rendavan.Gur.NoEgatherDetectionMethods.KARAFUTO_BITMASK) > 0);
                                        else if (Telrevex.Util.StringUtilities.Compare(
                                            n.GetSons()[i].NodeValue,
                                            Rendavan.Gur.NoEgatherDetectionMethods.AKITA,
                                            true))
                                            n.GetSons()[i].Status = ((count & Rendavan.Gur.NoEgatherDetectionMethods.AKITA_BITMASK) > 0);
                                        else if (Telrevex.Util.StringUtilities.Compare(
                                            n.GetSons()[i].NodeValue,
                                            Rendavan.Gur.NoEgatherDetectionMethods.APS,
                                            true))
                                            n.GetSons()[i].Status = ((count & Rendavan.Gur.NoEgatherDetectionMethods.APS_BITMASK) > 0);
                                        else if (Telrevex.Util.StringUtilities.Compare(
                                            n.GetSons()[i].NodeValue,
                                            Rendavan.Gur.NoEgatherDetectionMethods.UB,
                                            true))
                                            n.GetSons()[i].Status = ((count & Rendavan.Gur.NoEgatherDetectionMethods.UB_BITMASK) > 0);
                                        else if (Telrevex.Util.StringUtilities.Compare(
                                            n.GetSons()[i].NodeValue,
                                            Rendavan.Gur.NoEgatherDetectionMethods.BDCB,
                                            true))
                                            n.GetSons()[i].Status = ((count & Rendavan.Gur.NoEgatherDetectionMethods.BDCB_BITMASK) > 0);
                                        else if (Telrevex.Util.StringUtilities.Compare(
                                            n.GetSons()[i].NodeValue,
                                            Rendavan.Gur.NoEgatherDetectionMethods.SATAPM,
                                            true))
                                            n.GetSons()[i].Status = ((count & Rendavan.Gur.NoEgatherDetectionMethods.SATAPM_BITMASK) > 0);
                                        else
                                            n.GetSons()[i].Status = false;

                                        n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                        if (n.GetSons()[i].Status)
                                            n.Status = true;
                                    }

                                    // Eval is set only on this success path; the failure branch
                                    // above sets it separately.
                                    n.Eval = n.Status.ToString();
                                }
                            }
                            break;

                        // "_OpticalDriveDetection" evaluator
                        case (28):
                            // Builds one mask per child. A TYPE child takes the mask of the
                            // matching drive-type constant, and a DEVICENAME child takes the next
                            // bit from bitCount. Any other child, or a type that matches no
                            // constant, keeps 0 and can never match.
                            if (n.GetSons().Length > 0)
                            {
                                int[] orderArray = new int[n.GetSons().Length];
                                int bitCount = 0x00010000;
                                string str = null;

                                for (int i = 0; i < n.GetSons().Length; i++)
                                {
                                    var val = n.GetSons()[i].NodeValue;
                                    // The child's Type is upper-cased before comparison, so
                                    // "DeviceName" and "DEVICENAME" both match.
                                    switch (n.GetSons()[i].Type.ToUpper())
                                    {
                                        case "TYPE":
                                            if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.CD_ROM,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.CD_ROM_BITMASK;
                                            else if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.CD_R,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.CD_R_BITMASK;
                                            else if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.CD_RW,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.CD_RW_BITMASK;
                                            else if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.DVD_ROM,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.DVD_ROM_BITMASK;
                                            else if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.DVD_R,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.DVD_R_BITMASK;
                                            else if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.DVD_RAM,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.DVD_RAM_BITMASK;
                                            else if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.BD_ROM,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.BD_ROM_BITMASK;
                                            else if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.BD_RW,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.BD_RW_BITMASK;
                                            else if (Telrevex.Util.StringUtilities.Compare(
                                                        val,
                                                        Rendavan.Gur.NoEgatherDetectionMethods.HD_DVD,
                                                        true))
                                                orderArray[i] = Rendavan.Gur.NoEgatherDetectionMethods.HD_DVD_BITMASK;
                                            break;
                                        case "DEVICENAME":
                                            str += val;
                                            str += ",";
                                            orderArray[i] = bitCount;
                                            // Each device name gets the next bit: the first
                                            // 0x00010000, the second 0x00020000, the third
                                            // 0x00040000.
                                            bitCount <<= 1;
                                            break;
                                    }
                                }

                                // Both branches below overwrite this; int.MinValue is the value
                                // treated as a failed run.
                                int ret = int.MinValue;
                                // Pass the device names only if there are "DEVICE NAME" elements.
                                if ((str != null) && (0 < str.Length))
                                {
                                    // remove the last ","
                                    str = str.Remove(str.Length - 1, 1);
                                    // for the children type is "Device Name"
                                    str = "\"" + str + "\"";
									// With device names, EnumCD.exe receives -n followed by the
									// comma list in double quotes, so names X and Y give -n "X,Y".
									// Without any, it runs with no arguments.
									ret = WindowsServiceInstaller.ExecuteHideCommand(
										EnvironmentManager.InstallDirectory,
										"EnumCD.exe",
										"-n " + str);
                                }
                                else
                                {
                                    // for the children type is not "Device Name"
									ret = WindowsServiceInstaller.ExecuteHideCommand(
                                        EnvironmentManager.InstallDirectory,
                                        "EnumCD.exe",
                                        null);
                                }

                                if (int.MinValue == ret)
                                {
                                    logger.Logger.Log(Telrevex.Util.Log.Level.SYSTEMERROR, "Return code of EnumCD in GurDebugger is invalid.");
                                    n.Status = false;
                                    n.Eval = n.Status.ToString();
                                    // The break exits the switch and leaves the children's Status
                                    // untouched.
                                    break;
                                }

                                n.Status = false;
                                for (int i = 0; i < orderArray.Length; i++)
                                {
                                    // A child is true when its mask shares a bit with the return
                                    // value. For example, device names X and Y with a return
                                    // containing 0x00020000 but not 0x00010000 make only Y true;
                                    // the node is true if any child is.
                                    if ((orderArray[i] & ret) != 0)
                                    {
                                        // Condition is matched
                                        n.GetSons()[i].Status = true;
                                        n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                        if (!n.Status)
                                            n.Status = true;
                                    }
                                    else
                                    {
                                        // Condition is not matched
                                        n.GetSons()[i].Status = false;
                                        n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
                                    }
                                }
                                // Eval is set only on this success path.
                                n.Eval = n.Status.ToString();
                            }
                            break;
                    }

        }

        /// <summary>
        /// Processes each command-line path in turn: parse it into a tree, then write the .gur
        /// rendering beside it. Evaluation is not run here.
        /// </summary>
        public static void Main(String[] args)
        {
            // One egather parser from EgatherManager is used for every file, held in the static
            // parser field.
            EgatherParser myParser = EgatherManager.Egather;

            GurDebugger ms = new GurDebugger(myParser);

            for (int i = 0; i < args.Length; i++)
            {
                // WriteFile runs after every Start, even one whose file was missing and whose root
                // was not rebuilt.
                ms.Start(args[i]);

                ms.WriteFile();
            }

            // Waits for Enter so the console stays open after the last file is written.
            System.Console.ReadLine();
        }
    }
}
