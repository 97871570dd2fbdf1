/*
 * Reads the language option from Options.ini in the program data folder and uses it to choose a
 * report phrase file and a library XML path. It then serves numbered phrases and a culture name
 * from that choice. Codes "1", "3" and "4" select English, Ukrainian and Belarusian. Any other
 * code falls back to Russian, and so does a failure to read the options.
 */
namespace ssclib
{
    public class lang
    {
        private readonly ini LangIni;
        private string optLanguage;

        public lang()
        {
            #region Загрузка языкового файла отчётов
            
            // Russian is the default, and the checks below only replace it for "1", "3" or "4", so
            // an unknown code such as "2" keeps the Russian files.
            string ini_file_name = "Reports_Russian.ini";
            
            try
            {
                var optionsFile = new ini(common_var.pthProgramData + "Options.ini");
                optLanguage = optionsFile.GetSetting("Settings", "Language"); 
            }
            catch
            {
                // A missing or unreadable Options.ini is treated like code "0", which falls
                // through to Russian.
                optLanguage = "0";
            }

            // This sets the shared global path as a side effect of building the object, so other
            // code reading common_var sees the chosen language.
            common_var.stiLangFilePath = common_var.pthDirectoryApp + @"Libraries\ru.xml";

            if (optLanguage == "1")
            {
                ini_file_name = "Reports_English.ini";
                common_var.stiLangFilePath = common_var.pthDirectoryApp + @"Libraries\en.xml";
            }

            if (optLanguage == "3")
            {
                ini_file_name = "Reports_Ukrainian.ini";
                common_var.stiLangFilePath = common_var.pthDirectoryApp + @"Libraries\uk.xml";
            }

            if (optLanguage == "4")
            {
                ini_file_name = "Reports_Belarusian.ini";
                common_var.stiLangFilePath = common_var.pthDirectoryApp + @"Libraries\be.xml";
            }

            LangIni = new ini(common_var.pthDirectoryApp + @"Libraries\" + ini_file_name);
            
            #endregion
        }

        public string Str(int APhrase)
        {
            // The phrase number is the key in the Phrases section, and the literal marker "#10#13"
            // becomes one newline; for example, a stored "A#10#13B" returns "A", newline, "B".
            return LangIni.GetSetting(@"Phrases", APhrase.ToString()).Replace("#10#13", "\n");
        }

        public string StrUpper(int APhrase)
        {
            return Str(APhrase).ToUpper();
        }

        public string StrLower(int APhrase)
        {
            return Str(APhrase).ToLower();
        }

        public string GetCulture()
        {
            // These codes must stay in step with the constructor so that the culture matches the
            // phrase file in use.
            if (optLanguage == "1")
            {
                return "en-US";
            }

            if (optLanguage == "3")
            {
                return "uk-UA";
            }

            if (optLanguage == "4")
            {
                return "be-BY";
            }

            return "ru-RU";
        }
    }
}
