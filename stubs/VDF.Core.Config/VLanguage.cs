// Replacement in stubs/ for the language class of the product's VDF.Core library, which is not
// to be had here; written from its callers (App.Lang, VTranslationConverter).
using System;
using System.Collections.Generic;
using System.IO;

namespace VDF.Core.Config
{
    /// <summary>
    /// The texts of one language file, one "KEY=text" per line. An unknown key translates to
    /// itself.
    /// </summary>
    public class VLanguage
    {
        private Dictionary<string, string> m_Texts = new Dictionary<string, string>();

        public VLanguage(string p_sFileName)
        {
            foreach (string sLine in File.ReadAllLines(p_sFileName))
            {
                int index = sLine.IndexOf('=');
                if (index > 0)
                {
                    m_Texts[sLine.Substring(0, index).Trim()] = sLine.Substring(index + 1).Trim();
                }
            }
        }

        public string Translate(string p_sKey)
        {
            string sText;
            return m_Texts.TryGetValue(p_sKey, out sText) ? sText : p_sKey;
        }
    }
}
