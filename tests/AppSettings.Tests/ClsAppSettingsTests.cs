/*
 * Tests ClsAppSettings through a small subclass with one setting of each type, all at index 0.
 * Each test class instance points XDG_CONFIG_HOME at a fresh temporary folder, so on Unix the
 * Application Data folder lies inside it. It also builds the two settings-file paths that
 * InitSettings reads. Each test then loads settings through OLoadSettings as a fresh program start
 * would. It either changes the settings and reloads them, or writes files by hand first. The tests
 * check round trips, when writes happen, which file is read first, unknown names and a value that
 * fails to convert. Dispose deletes the whole temporary tree.
 */
using System;
using System.IO;
using Xunit;


namespace AppSettings.Tests
{
    /// <summary>
    /// A small caller of ClsAppSettings: one setting of each type, named after its enum.
    /// </summary>
    public class ClsTestSettings : ClsAppSettings
    {
        public enum EnumBoolSettings {Enabled};
        public enum EnumDblSettings {Scale};
        public enum EnumIntSettings {Count};
        public enum EnumStrSettings {Title};

        /// <summary>
        /// These are public so the tests can build the expected file paths from the same values.
        /// </summary>
        public const String mcSTR_APPLICATION_DATA_PATH = "AppSettingsTests";
        public const String mcSTR_SETTINGS_FILE = "TestSettings";

        public ClsTestSettings()
        {
            mStrApplicationDataPath = mcSTR_APPLICATION_DATA_PATH;
            mStrSettingsFile = mcSTR_SETTINGS_FILE;

            mIntBoolSettingCount = 1;
            maBoolSettings = new bool[1];
            maStrBoolSettings = new String[mIntSettingStringCount, 1];
            mIntDblSettingCount = 1;
            maDblSettings = new double[1];
            maStrDblSettings = new String[mIntSettingStringCount, 1];
            mIntIntSettingCount = 1;
            maIntSettings = new int[1];
            maStrIntSettings = new String[mIntSettingStringCount, 1];
            mIntStrSettingCount = 1;
            maStrSettings = new String[1];
            maStrStrSettings = new String[mIntSettingStringCount, 1];

            InitBoolSetting(0, Enum.GetNames(typeof(EnumBoolSettings)), true, "A bool");
            InitDblSetting(0, Enum.GetNames(typeof(EnumDblSettings)), 1.5, "A double");
            InitIntSetting(0, Enum.GetNames(typeof(EnumIntSettings)), 7, "An int");
            InitStrSetting(0, Enum.GetNames(typeof(EnumStrSettings)), "initial", "A string");
        }
    }

    /// <summary>
    /// Runs ClsAppSettings against a temporary Application Data folder (XDG_CONFIG_HOME) and a
    /// temporary program folder, never the real user's settings folder. The tests of one class
    /// run one at a time, which the shared environment variable needs.
    /// </summary>
    public class ClsAppSettingsTests : IDisposable
    {
        /// <summary>
        /// Each setting type has exactly one member, so index 0 addresses it everywhere.
        /// </summary>
        private const int mcINT_INDEX = 0;
        private String mStrRootFolder;
        private String mStrApplicationPath;
        private String mStrAppDataFile;
        private String mStrProgramFolderFile;

        public ClsAppSettingsTests()
        {
            // xUnit builds a new class instance for each test, so every test gets its own random
            // root folder.
            mStrRootFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            String strConfigFolder = Path.Combine(mStrRootFolder, "config");
            // GetFolderPath gives "" for a folder that does not exist, so it is made first.
            Directory.CreateDirectory(strConfigFolder);
            // The variable is process-wide, so it affects every settings load in the process until
            // another test sets it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", strConfigFolder);

            // Both files are named the way InitSettings names them, with "\\" joins.
            mStrAppDataFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\"
                + ClsTestSettings.mcSTR_APPLICATION_DATA_PATH + "\\" + ClsTestSettings.mcSTR_SETTINGS_FILE + ".xml";
            // Neither the program folder nor the program file is created here; InitSettings only
            // receives prog.exe's path.
            String strProgramFolder = Path.Combine(mStrRootFolder, "bin");
            mStrApplicationPath = strProgramFolder + "\\prog.exe";
            mStrProgramFolderFile = strProgramFolder + "\\" + ClsTestSettings.mcSTR_SETTINGS_FILE + ".xml";
        }

        public void Dispose()
        {
            // Deletes the root recursively, taking both settings files and the config folder with
            // it.
            Directory.Delete(mStrRootFolder, true);
        }

        /// <summary>
        /// A new instance starts from the constructor's values (true, 1.5, 7, "initial") and then
        /// reads whatever files exist.
        /// </summary>
        private ClsTestSettings OLoadSettings()
        {
            ClsTestSettings oSettings = new ClsTestSettings();
            oSettings.InitSettings(mStrApplicationPath);
            return oSettings;
        }

        // Writes a settings file by hand, one Setting element for each name and value pair.
        private static void WriteFile(String strPath, params String[] aStrNamesAndValues)
        {
            // Names and values go in unescaped, so callers pass plain text. Example: WriteFile(p,
            // "Count", "1") writes
            // <TestSettings><Setting><Name>Count</Name><Description>d</Description><Value>1</Value></Setting></TestSettings>.
            String strXml = "<TestSettings>";
            // Arguments are read in pairs; an odd count makes the last name read one past the end
            // and throw IndexOutOfRangeException.
            for(int intIndex = 0; intIndex < aStrNamesAndValues.Length; intIndex += 2)
            {
                strXml += "<Setting><Name>" + aStrNamesAndValues[intIndex] + "</Name><Description>d</Description><Value>"
                    + aStrNamesAndValues[intIndex + 1] + "</Value></Setting>";
            }
            File.WriteAllText(strPath, strXml + "</TestSettings>");
        }

        [Fact]
        public void WriteSettingFile_SavesAllFourTypes_ForANewInstance()
        {
            ClsTestSettings oSettings = OLoadSettings();
            oSettings.SetBoolSetting(mcINT_INDEX, false, false);
            // 0.1 + 0.2 is 0.30000000000000004, so the exact Assert.Equal checks that the double
            // survives with full precision. The string checks markup characters and non-ASCII
            // letters.
            oSettings.SetDblSetting(mcINT_INDEX, 0.1 + 0.2, false);
            oSettings.SetIntSetting(mcINT_INDEX, -42, false);
            oSettings.SetStrSetting(mcINT_INDEX, "Zoë <&> café", false);
            // Every setter passed false, so nothing reaches disk until this explicit write.
            oSettings.WriteSettingFile();

            ClsTestSettings oLoaded = OLoadSettings();
            Assert.False(oLoaded.BoolSetting(mcINT_INDEX));
            Assert.Equal(0.1 + 0.2, oLoaded.DblSetting(mcINT_INDEX));
            Assert.Equal(-42, oLoaded.IntSetting(mcINT_INDEX));
            Assert.Equal("Zoë <&> café", oLoaded.StrSetting(mcINT_INDEX));
        }

        [Fact]
        public void Setters_WriteAtOnceOnlyWhenImmediate_AndDisposeSavesTheRest()
        {
            ClsTestSettings oSettings = OLoadSettings();
            // Only this change is written at once; the string change stays in memory.
            oSettings.SetIntSetting(mcINT_INDEX, 8, true);
            oSettings.SetStrSetting(mcINT_INDEX, "later", false);

            ClsTestSettings oLoaded = OLoadSettings();
            Assert.Equal(8, oLoaded.IntSetting(mcINT_INDEX));
            // The second instance still reads "initial", which shows the false setter did not
            // write.
            Assert.Equal("initial", oLoaded.StrSetting(mcINT_INDEX));

            // Dispose on the first instance writes the pending string, which a third load then
            // sees.
            oSettings.Dispose();
            Assert.Equal("later", OLoadSettings().StrSetting(mcINT_INDEX));
        }

        [Fact]
        public void InitSettings_ReadsAppDataFileFirst_ThenProgramFolderFile_ElseKeepsInitialValues()
        {
            // With both files present, the Application Data value 1 wins over the program-folder
            // value 2. Removing the first file exposes 2, and removing both leaves the
            // constructor's 7.
            WriteFile(mStrAppDataFile, "Count", "1");
            WriteFile(mStrProgramFolderFile, "Count", "2");
            Assert.Equal(1, OLoadSettings().IntSetting(mcINT_INDEX));

            File.Delete(mStrAppDataFile);
            Assert.Equal(2, OLoadSettings().IntSetting(mcINT_INDEX));

            File.Delete(mStrProgramFolderFile);
            Assert.Equal(7, OLoadSettings().IntSetting(mcINT_INDEX));
        }

        [Fact]
        public void InitSettings_IgnoresANameThatNoSettingDeclares()
        {
            // The unknown name comes first, so the test also shows that reading continues past it
            // to Count.
            WriteFile(mStrAppDataFile, "Unknown", "5", "Count", "3");
            Assert.Equal(3, OLoadSettings().IntSetting(mcINT_INDEX));
        }

        [Fact]
        public void InitSettings_StopsQuietlyAtAValueThatDoesNotConvert()
        {
            // Order matters: Title is read, "three" fails to convert, and loading stops there. So
            // Count keeps 7, and Enabled never gets "False" and stays true.
            WriteFile(mStrAppDataFile, "Title", "from file", "Count", "three", "Enabled", "False");
            ClsTestSettings oSettings = OLoadSettings();
            Assert.Equal("from file", oSettings.StrSetting(mcINT_INDEX));
            Assert.Equal(7, oSettings.IntSetting(mcINT_INDEX));
            Assert.True(oSettings.BoolSetting(mcINT_INDEX));
        }
    }
}
