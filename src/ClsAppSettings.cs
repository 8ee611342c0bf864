/*
 * Keeps an application's settings in four typed value arrays (bool, double, int, string), each
 * paired with a two-row table of names and descriptions, and loads and saves them as an XML file.
 * Settings are registered first through the Init*Setting methods. InitSettings then works out the
 * file paths and overwrites registered values with any entries it finds in the file, matched by
 * name. Getters and setters work by index, and a setter may save at once. WriteSettingFile or
 * Dispose writes every setting back to the path that InitSettings computed.
 */
using System;
using System.IO;
using System.Xml;


namespace AppSettings
{
    /// <summary>
    /// The value arrays, name tables and counts are never allocated or set in this class. A derived
    /// class must create them, with each table's first dimension at least 2, and set
    /// mStrApplicationDataPath and mStrSettingsFile before the other members are used.
    /// </summary>
    public abstract class ClsAppSettings
    {
        // Reading and writing settings file:
        private const String mcSTR_XML_SETTING_TAG = "Setting";
        /// <summary>
        /// Tag of each setting record and of its value; the Name and Description tags come from the
        /// enum names instead.
        /// </summary>
        private const String mcSTR_XML_SETTING_VALUE_TAG = "Value";
        private const String mcSTR_XML_SUFFIX = ".xml";
        /// <summary>
        /// Set only by InitSettings. Writes always go to this path, even when the settings were
        /// read from the application folder.
        /// </summary>
        private String mStrSettingFileFullPath;
        private String mStrSettingFolderPath;

        // Enumerated setting strings:
        String[] maStrEnumSettingStringNames;
        /// <summary>
        /// Its values index the first dimension of every maStr*Settings table: row 0 holds names
        /// and row 1 holds descriptions.
        /// </summary>
        protected enum mEnumSettingStrings {Name, Description};

        // The settings are read from the Application Data folder if the file exists there, otherwise
        //  they're read from the application folder. They are always written to the Application Data folder.
        protected String mStrApplicationDataPath;
        protected String mStrSettingsFile;

        // Strings
        protected int mIntSettingStringCount;

        /// <summary>
        /// Each typed group has a value array, a name/description table using the same index, and a
        /// count. Only the first count entries are matched, read or written.
        /// </summary>
        protected bool[] maBoolSettings;
        protected String[,] maStrBoolSettings;
        protected int mIntBoolSettingCount;


        protected int[] maIntSettings;
        protected String[,] maStrIntSettings;
        protected int mIntIntSettingCount;


        protected double[] maDblSettings;
        protected String[,] maStrDblSettings;
        protected int mIntDblSettingCount;

        protected String[] maStrSettings;
        protected String[,] maStrStrSettings;
        protected int mIntStrSettingCount;
        

        public ClsAppSettings()
        {
            maStrEnumSettingStringNames = Enum.GetNames(typeof(mEnumSettingStrings));

            // Equals the number of enum members, so 2.
            mIntSettingStringCount = maStrEnumSettingStringNames.Length;

        }

        /// <summary>
        /// Must run after every Init*Setting call, because file entries only match names already in
        /// the tables, and a later Init call would replace a loaded value with its initial one. It
        /// must also run before any write, since it sets the paths WriteSettingFile uses. If the
        /// file exists in neither place, all initial values stay unchanged.
        /// </summary>
        public void InitSettings(String strApplicationPath)
        {
            bool boolSettingsFileExists = false;
            String strSettingsFilePath;


            // Joined with backslashes: with mStrApplicationDataPath "Vendor\\Tool" and
            // mStrSettingsFile "Config", the file is <ApplicationData>\Vendor\Tool\Config.xml.
            mStrSettingFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + mStrApplicationDataPath;
            mStrSettingFileFullPath = mStrSettingFolderPath + "\\" + mStrSettingsFile + mcSTR_XML_SUFFIX;

            // The Application Data copy wins whenever it exists; the application folder copy is
            // only a fallback.
            if(File.Exists(mStrSettingFileFullPath))
            {
                boolSettingsFileExists = true;
                strSettingsFilePath = mStrSettingFileFullPath;
            }
            else
            {
                // Keeps strApplicationPath up to and including its last backslash, so
                // "C:\\App\\tool.exe" gives "C:\\App\\Config.xml". With no backslash, LastIndexOf
                // returns -1, the prefix is empty, and the bare file name is resolved against the
                // current directory.
                strSettingsFilePath = strApplicationPath.Substring(0, strApplicationPath.LastIndexOf('\\') + 1) + mStrSettingsFile + mcSTR_XML_SUFFIX;
                boolSettingsFileExists = File.Exists(strSettingsFilePath);
            }

            // If the file exists, read the settings from it.
            if(boolSettingsFileExists)
            {
                // Parse the XML file looking for the setting names.
                XmlTextReader xmlrSettings = null;
                // The empty catch swallows any exception, from malformed XML or a value Convert
                // cannot parse, and reading stops there. Settings matched before the failure keep
                // their file values; the rest keep their initial values.
                try
                {
                    xmlrSettings = new XmlTextReader(strSettingsFilePath);
                    // Drops the whitespace nodes that the indented writer puts between elements,
                    // so the loops only meet element, end-element and text nodes.
                    xmlrSettings.WhitespaceHandling = WhitespaceHandling.None;

                    // Look for the next setting tag.
                    while(xmlrSettings.Read())
                    {
                        // If this is the setting tag, read its elements.
                        if((xmlrSettings.NodeType == XmlNodeType.Element) && (xmlrSettings.Name == mcSTR_XML_SETTING_TAG))
                        {
                            // Read in all the individual elements in this setting.
                            while(xmlrSettings.Read())
                            {
                                // Exit the loop if this is the end tag.
                                if((xmlrSettings.NodeType == XmlNodeType.EndElement) && (xmlrSettings.Name == mcSTR_XML_SETTING_TAG))
                                    break;
            
                                // See if this is the Name element. This requires 
                                // checking all the is strSettingName fields.
                                if((xmlrSettings.NodeType == XmlNodeType.Element) && (xmlrSettings.Name == maStrEnumSettingStringNames[(int)mEnumSettingStrings.Name]))
                                {
                                    // Moves from the Name element to its text node, whose Value
                                    // CheckMatch compares. CheckMatch may read on to the Value
                                    // element, after which this loop keeps scanning for the
                                    // Setting end tag.
                                    xmlrSettings.Read();
                                    CheckMatch(xmlrSettings);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Clean up.
                    if(null != xmlrSettings)
                        xmlrSettings.Close();
                }
            }
        }

        /// <summary>
        /// Stores the initial value and description, and takes the name from aStrEnumNames at the
        /// same index, so a setting's index and its name position line up. The index is not checked
        /// against the array sizes.
        /// </summary>
        public void InitBoolSetting(int intSettingIndex, String[] aStrEnumNames, bool boolSettingInitialValue, String strSettingDescription)
        {
            maBoolSettings[intSettingIndex] = boolSettingInitialValue;
            maStrBoolSettings[(int)mEnumSettingStrings.Name, intSettingIndex] = aStrEnumNames[intSettingIndex];
            maStrBoolSettings[(int)mEnumSettingStrings.Description, intSettingIndex] = strSettingDescription;
        }

        /// <summary>
        /// Same pattern as InitBoolSetting, for the double group.
        /// </summary>
        public void InitDblSetting(int intSettingIndex, String[] aStrEnumNames, double dblSettingInitialValue, String strSettingDescription)
        {
            maDblSettings[intSettingIndex] = dblSettingInitialValue;
            maStrDblSettings[(int)mEnumSettingStrings.Name, intSettingIndex] = aStrEnumNames[intSettingIndex];
            maStrDblSettings[(int)mEnumSettingStrings.Description, intSettingIndex] = strSettingDescription;
        }

        /// <summary>
        /// Same pattern, for the int group.
        /// </summary>
        public void InitIntSetting(int intSettingIndex, String[] aStrEnumNames, int intSettingInitialValue, String strSettingDescription)
        {
            maIntSettings[intSettingIndex] = intSettingInitialValue;
            maStrIntSettings[(int)mEnumSettingStrings.Name, intSettingIndex] = aStrEnumNames[intSettingIndex];
            maStrIntSettings[(int)mEnumSettingStrings.Description, intSettingIndex] = strSettingDescription;
        }

        /// <summary>
        /// Same pattern, for the string group.
        /// </summary>
        public void InitStrSetting(int intSettingIndex, String[] aStrEnumNames, String strSettingInitialValue, String strSettingDescription)
        {
            maStrSettings[intSettingIndex] = strSettingInitialValue;
            maStrStrSettings[(int)mEnumSettingStrings.Name, intSettingIndex] = aStrEnumNames[intSettingIndex];
            maStrStrSettings[(int)mEnumSettingStrings.Description, intSettingIndex] = strSettingDescription;
        }


        public void Dispose() 
        {
            // Any exception from the write reaches the caller, because WriteSettingFile has no
            // catch.
            WriteSettingFile();
        }

        /// <summary>
        /// Rewrites the whole file on every call, in group order bool, double, int, string. The
        /// finally block closes the writer, but errors such as an unwritable folder still
        /// propagate.
        /// </summary>
        public void WriteSettingFile()
        {
            // Write the settings to the settings file in the Application Data folder.
            XmlTextWriter xmlwSettings = null;
            try
            {
                // Ensure that the folder exists:

                if(!Directory.Exists(mStrSettingFolderPath))
                    Directory.CreateDirectory(mStrSettingFolderPath);
                
                // UTF-8, so that characters outside ASCII are kept rather than written as "?".
                xmlwSettings = new XmlTextWriter(mStrSettingFileFullPath, System.Text.Encoding.UTF8);
                xmlwSettings.Formatting = Formatting.Indented;
                xmlwSettings.WriteStartDocument();
                // The root element is named after mStrSettingsFile. Reading ignores the root name
                // and looks only for Setting elements.
                xmlwSettings.WriteStartElement(mStrSettingsFile);

                for(int intIndex = 0; intIndex < mIntBoolSettingCount; intIndex ++)
                {
                    // Values are stored as ToString text; for example, true becomes "True", which
                    // Convert.ToBoolean reads back in CheckMatch.
                    WriteSetting(xmlwSettings, maStrBoolSettings[(int)mEnumSettingStrings.Name, intIndex], 
                        maStrBoolSettings[(int)mEnumSettingStrings.Description, intIndex], maBoolSettings[intIndex].ToString());
                }
                for(int intIndex = 0; intIndex < mIntDblSettingCount; intIndex ++)
                {
                    WriteSetting(xmlwSettings, maStrDblSettings[(int)mEnumSettingStrings.Name, intIndex], 
                        maStrDblSettings[(int)mEnumSettingStrings.Description, intIndex], maDblSettings[intIndex].ToString());
                }
                for(int intIndex = 0; intIndex < mIntIntSettingCount; intIndex ++)
                {
                    WriteSetting(xmlwSettings, maStrIntSettings[(int)mEnumSettingStrings.Name, intIndex], 
                        maStrIntSettings[(int)mEnumSettingStrings.Description, intIndex], maIntSettings[intIndex].ToString());
                }
                for(int intIndex = 0; intIndex < mIntStrSettingCount; intIndex ++)
                {
                    WriteSetting(xmlwSettings, maStrStrSettings[(int)mEnumSettingStrings.Name, intIndex], 
                        maStrStrSettings[(int)mEnumSettingStrings.Description, intIndex], maStrSettings[intIndex]);
                }

                xmlwSettings.WriteEndElement();
            }
            finally
            {
                if(null != xmlwSettings)
                xmlwSettings.Close();
            }
        }

        // Getter/Setter methods for bool/double/int settings.
        public bool BoolSetting(int intSettingIndex)
        {
            // The index is not checked, so one at or beyond the array length throws
            // IndexOutOfRangeException.
            return (maBoolSettings[intSettingIndex]);
        }

        // Setter methods for bool/double/int settings.
        public void SetBoolSetting(int intSettingIndex, bool boolValue, bool boolWriteImmediate)
        {
            maBoolSettings[intSettingIndex] = boolValue;

            // A true flag rewrites the whole file, not just this setting. Several changes can be
            // made with false and saved by one later WriteSettingFile call.
            if(boolWriteImmediate)
                WriteSettingFile();
        }


        // Getter methods for bool/double/int settings.
        public double DblSetting(int intSettingIndex)
        {
            return (maDblSettings[intSettingIndex]);
        }

        // Setter methods for bool/double/int settings.
        public void SetDblSetting(int intSettingIndex, double dblValue, bool boolWriteImmediate)
        {
            maDblSettings[intSettingIndex] = dblValue;

            if(boolWriteImmediate)
                WriteSettingFile();
        }


        // Getter methods for bool/double/int settings.
        public int IntSetting(int intSettingIndex)
        {
            return (maIntSettings[intSettingIndex]);
        }

        // Setter methods for bool/double/int settings.
        public void SetIntSetting(int intSettingIndex, int intValue, bool boolWriteImmediate)
        {
            maIntSettings[intSettingIndex] = intValue;

            if(boolWriteImmediate)
                WriteSettingFile();
        }


        // Getter methods for bool/double/int settings.
        public String StrSetting(int intSettingIndex)
        {
            return (maStrSettings[intSettingIndex]);
        }

        // Setter methods for bool/double/int settings.
        public void SetStrSetting(int intSettingIndex, String strValue, bool boolWriteImmediate)
        {
            maStrSettings[intSettingIndex] = strValue;

            if(boolWriteImmediate)
                WriteSettingFile();
        }


        //StrSettingName, StrSettingDescription, StrSettingValue
        private void WriteSetting(XmlTextWriter xmlwSettings, String strName, String strDescription, String strValue)
        {
            // Writes one record as Setting containing Name, Description and Value elements, in
            // that order. This is the layout InitSettings and StrGetValue4Name expect when
            // reading.
            xmlwSettings.WriteStartElement(mcSTR_XML_SETTING_TAG);
            xmlwSettings.WriteElementString(maStrEnumSettingStringNames[(int)mEnumSettingStrings.Name], strName);
            xmlwSettings.WriteElementString(maStrEnumSettingStringNames[(int)mEnumSettingStrings.Description], strDescription);
            xmlwSettings.WriteElementString(mcSTR_XML_SETTING_VALUE_TAG, strValue);
            xmlwSettings.WriteEndElement();
            
        }

        /// <summary>
        /// Called with the reader on the Name element's text node. Searches the bool, double, int
        /// and string names in that order and stops at the first match, so a name registered in two
        /// groups only loads into the first. An unknown name leaves the reader where it is.
        /// </summary>
        private void CheckMatch(XmlTextReader xmlrSettings)
        {
            for(int intIndex = 0; intIndex < mIntBoolSettingCount; intIndex ++)
            {
                if(xmlrSettings.Value == maStrBoolSettings[(int)mEnumSettingStrings.Name, intIndex])
                {
                    // If no Value element follows, StrGetValue4Name returns null. Convert turns
                    // null into false here and 0 in the numeric groups, while a string setting is
                    // set to null.
                    maBoolSettings[intIndex] = System.Convert.ToBoolean(StrGetValue4Name(xmlrSettings));
                    return;
                }
            }

            for(int intIndex = 0; intIndex < mIntDblSettingCount; intIndex ++)
            {
                if(xmlrSettings.Value == maStrDblSettings[(int)mEnumSettingStrings.Name, intIndex])
                {
                    maDblSettings[intIndex] = System.Convert.ToDouble(StrGetValue4Name(xmlrSettings));
                    return;
                }
            }

            for(int intIndex = 0; intIndex < mIntIntSettingCount; intIndex ++)
            {
                if(xmlrSettings.Value == maStrIntSettings[(int)mEnumSettingStrings.Name, intIndex])
                {
                    maIntSettings[intIndex] = System.Convert.ToInt32(StrGetValue4Name(xmlrSettings));
                    return;
                }
            }

            for(int intIndex = 0; intIndex < mIntStrSettingCount; intIndex ++)
            {
                if(xmlrSettings.Value == maStrStrSettings[(int)mEnumSettingStrings.Name, intIndex])
                {
                    maStrSettings[intIndex] = StrGetValue4Name(xmlrSettings);
                    return;
                }
            }
        }

        // Read the Value (Tag) from a Setting name. This should be 
        // followed by text before the next element end tag.
        private String StrGetValue4Name(XmlTextReader xmlrSettings)
        {
            // Advance to next element
            xmlrSettings.Read();
            
            // Advance to the Value element, skipping any nodes in between.
            while((xmlrSettings.NodeType != XmlNodeType.Element) || (xmlrSettings.Name != mcSTR_XML_SETTING_VALUE_TAG))
            {
                // Returns null only when the document ends before a Value element is found.
                if(!xmlrSettings.Read())
                    return null;
            }
            // Moves into the Value element so the current node is its text; for example,
            // <Value>42</Value> yields "42".
            xmlrSettings.Read();
            
            // Return the Value of the current node.
            return xmlrSettings.Value;
        }
    }
}
