/*
 * Defines a settings class with one setting of each type, and a console program that loads those
 * settings for the running executable, prints every value, raises a run counter and may store a
 * user name. The constructor must size all four value arrays, their string tables and their counts
 * before any Init*Setting call. Main then calls InitSettings, reads the values, changes them
 * through the Set* methods and ends with Dispose. The enum members double as setting names and as
 * array indexes.
 */
using System;
using AppSettings;


namespace AppSettingsExample
{
    /// <summary>
    /// The example's settings: one of each type, named after the enums below. The arrays are
    /// allocated and the counts set before the Init*Setting calls, as ClsAppSettings expects.
    /// </summary>
    public class ClsExampleSettings : ClsAppSettings
    {
        public enum EnumBoolSettings {ShowGreeting};
        public enum EnumDblSettings {WindowScale};
        public enum EnumIntSettings {RunCount};
        public enum EnumStrSettings {UserName};

        public ClsExampleSettings()
        {
            // Enum.GetNames returns names in ascending value order, so position N holds the member
            // whose value is N. That lets the (int) casts below index both these arrays and the
            // value arrays.
            String[] aStrBoolNames = Enum.GetNames(typeof(EnumBoolSettings));
            String[] aStrDblNames = Enum.GetNames(typeof(EnumDblSettings));
            String[] aStrIntNames = Enum.GetNames(typeof(EnumIntSettings));
            String[] aStrStrNames = Enum.GetNames(typeof(EnumStrSettings));

            mStrApplicationDataPath = "AppSettingsExample";
            mStrSettingsFile = "ExampleSettings";

            // Each count follows its enum, so a new enum member grows the arrays here. It still
            // gets no initial value or description unless a matching Init call is added below.
            mIntBoolSettingCount = aStrBoolNames.Length;
            maBoolSettings = new bool[mIntBoolSettingCount];
            // A table with mIntSettingStringCount rows, a count not set in this class, and one
            // column per setting.
            maStrBoolSettings = new String[mIntSettingStringCount, mIntBoolSettingCount];

            mIntDblSettingCount = aStrDblNames.Length;
            maDblSettings = new double[mIntDblSettingCount];
            maStrDblSettings = new String[mIntSettingStringCount, mIntDblSettingCount];

            mIntIntSettingCount = aStrIntNames.Length;
            maIntSettings = new int[mIntIntSettingCount];
            maStrIntSettings = new String[mIntSettingStringCount, mIntIntSettingCount];

            mIntStrSettingCount = aStrStrNames.Length;
            maStrSettings = new String[mIntStrSettingCount];
            maStrStrSettings = new String[mIntSettingStringCount, mIntStrSettingCount];

            // With one member per enum, every cast here is index 0. The initial values are true,
            // 1.0, 0 and "".
            InitBoolSetting((int)EnumBoolSettings.ShowGreeting, aStrBoolNames, true, "Greet the user at start");
            InitDblSetting((int)EnumDblSettings.WindowScale, aStrDblNames, 1.0, "Scale of the main window");
            InitIntSetting((int)EnumIntSettings.RunCount, aStrIntNames, 0, "Times the program has run");
            InitStrSetting((int)EnumStrSettings.UserName, aStrStrNames, "", "Name of the last user");
        }
    }

    public class ClsProgram
    {
        public static void Main(String[] aStrArgs)
        {
            ClsExampleSettings oSettings = new ClsExampleSettings();
            // Environment.ProcessPath is the full path of the running executable and can be null.
            oSettings.InitSettings(Environment.ProcessPath);

            // Each loop prints one line per member in value order, for example "RunCount = 0" on a
            // first run.
            foreach(ClsExampleSettings.EnumBoolSettings enumSetting in Enum.GetValues(typeof(ClsExampleSettings.EnumBoolSettings)))
                Console.WriteLine(enumSetting + " = " + oSettings.BoolSetting((int)enumSetting));
            foreach(ClsExampleSettings.EnumDblSettings enumSetting in Enum.GetValues(typeof(ClsExampleSettings.EnumDblSettings)))
                Console.WriteLine(enumSetting + " = " + oSettings.DblSetting((int)enumSetting));
            foreach(ClsExampleSettings.EnumIntSettings enumSetting in Enum.GetValues(typeof(ClsExampleSettings.EnumIntSettings)))
                Console.WriteLine(enumSetting + " = " + oSettings.IntSetting((int)enumSetting));
            foreach(ClsExampleSettings.EnumStrSettings enumSetting in Enum.GetValues(typeof(ClsExampleSettings.EnumStrSettings)))
                Console.WriteLine(enumSetting + " = " + oSettings.StrSetting((int)enumSetting));

            // The counter is written at once; the name is kept only by the Dispose below.
            int intRunCount = oSettings.IntSetting((int)ClsExampleSettings.EnumIntSettings.RunCount);
            // Worked example: a stored count of 4 is printed as 4 and saved as 5.
            oSettings.SetIntSetting((int)ClsExampleSettings.EnumIntSettings.RunCount, intRunCount + 1, true);
            // The guard keeps aStrArgs[0] from being read when no argument was given.
            if(aStrArgs.Length > 0)
                oSettings.SetStrSetting((int)ClsExampleSettings.EnumStrSettings.UserName, aStrArgs[0], false);

            oSettings.Dispose();
        }
    }
}
