// A plain stand-in for the dental CAD engine (DentalConfig): not the engine itself. It holds the
// settings, translations, colors and icon names that ZenroRix reads.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace DentalConfig
{
    /// <summary>
    /// The configuration shared by the viewer and the CAD side.
    /// </summary>
    public static class ConfigBase
    {
        static ConfigBase()
        {
            ApplicationSettings = new ApplicationSettingsProvider();
            Translation = new KeywordProvider();
            ColorParams = new ColorProvider();
            Icon = new KeywordProvider();
        }

        public static ApplicationSettingsProvider ApplicationSettings { get; set; }

        public static KeywordProvider Translation { get; private set; }

        public static ColorProvider ColorParams { get; private set; }

        /// <summary>
        /// Icon names by keyword.
        /// </summary>
        public static KeywordProvider Icon { get; private set; }
    }

    /// <summary>
    /// The viewer's application settings.
    /// </summary>
    public class ApplicationSettingsProvider
    {
        public string AppDir { get; set; }

        public string LanguageDir { get; set; }

        public string LanguageId { get; set; }
    }

    /// <summary>
    /// Texts by keyword, loaded from XML files in which every element with a "name" attribute gives
    /// the text of that keyword. A keyword with no loaded text stands for itself.
    /// </summary>
    public class KeywordProvider
    {
        protected readonly Dictionary<string, string> Keywords = new Dictionary<string, string>();

        public string this[string keyword]
        {
            get
            {
                string text;
                return Keywords.TryGetValue(keyword, out text) ? text : keyword;
            }
        }

        /// <summary>
        /// The keyword's text used as the format string for the arguments.
        /// </summary>
        public string StringFormat(string keyword, params object[] args)
        {
            return string.Format(this[keyword], args);
        }

        /// <summary>
        /// Loads a file on top of the loaded keywords, keeping the texts they already have. The
        /// stand-in's files hold no includes, so ignoreIncludes changes nothing.
        /// </summary>
        public void LoadAdditionalFileWithoutOverwritingExistingKeywords(string path, bool ignoreIncludes)
        {
            LoadFile(path, false);
        }

        protected void LoadFile(string path, bool overwriteExisting)
        {
            foreach (var element in XDocument.Load(path).Descendants())
            {
                var name = (string)element.Attribute("name");
                if (name != null && (overwriteExisting || !Keywords.ContainsKey(name)))
                    Keywords[name] = element.Value;
            }
        }
    }

    /// <summary>
    /// Color values by name, in the same file form as the keyword texts.
    /// </summary>
    public class ColorProvider : KeywordProvider
    {
        /// <summary>
        /// Loads a color file; its values replace those of the same name.
        /// </summary>
        public void Load(string path)
        {
            LoadFile(path, true);
        }

        public void MergeWithOtherColorProvider(ColorProvider other, bool overwriteExisting)
        {
            foreach (var color in other.Keywords)
                if (overwriteExisting || !Keywords.ContainsKey(color.Key))
                    Keywords[color.Key] = color.Value;
        }
    }
}

namespace DentalConfig.Utils
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The messages of the exception and of each inner exception, one a line, outermost first.
        /// </summary>
        public static string GetExceptionMessageIncludingInnerExceptions(Exception e)
        {
            var messages = new List<string>();
            for (var inner = e; inner != null; inner = inner.InnerException)
                messages.Add(inner.Message);
            return string.Join(Environment.NewLine, messages);
        }
    }
}
