using System;
using System.Configuration;
using System.Globalization;
using System.Windows;
using VDF.Core.Config;

namespace VTransfer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static VLanguage m_Lang = new VLanguage(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VTransfer.lang"));

        /// <summary>
        /// The texts of the language file that is shipped next to the program.
        /// </summary>
        public static VLanguage Lang
        {
            get { return m_Lang; }
        }

        public static string FormatLanguage(string p_sKey, params object[] p_Args)
        {
            return string.Format(Lang.Translate(p_sKey), p_Args);
        }

        /// <summary>
        /// Reads a value from the appSettings of the program's configuration file, converted to
        /// the type of the default, which is returned when the key is unset.
        /// </summary>
        public static T GetVimini<T>(string p_sKey, T p_Default)
        {
            string sValue = ConfigurationManager.AppSettings[p_sKey];
            if (string.IsNullOrWhiteSpace(sValue))
                return p_Default;

            return (T)Convert.ChangeType(sValue, typeof(T), CultureInfo.InvariantCulture);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
