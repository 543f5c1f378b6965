/*
 * A serializable text reference that resolves an I2 Localization term, falling back to
 * PlaceHolderString when the term is blank or the "No Text" sentinel. ToString is the entry point:
 * it chooses between the translation and the placeholder, fills tokens from this term's
 * ParameterSet list, and then hands the remaining tokens to LocaHelper.TryGetGlobalParameter to
 * become configuration links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

namespace Utils
{
    [Serializable]
    public class TranslationTerm
    {
        public string Term;

        [TextArea(1, 5)]
        public string PlaceHolderString;

        public string SourceString { get; private set; }
        
        public List<ParameterSet> Parameters = new List<ParameterSet>();

        private void UpdateTerm()
        {
            // SourceString is set to the term's text in the language with code EN, or to an empty
            // string when the term is blank or "No Text".
            if (!string.IsNullOrWhiteSpace(Term) && Term != "No Text")
            {
                SourceString = LocalizationManager.GetTranslation(Term, false, overrideLanguage:LocalizationManager.GetLanguageFromCode("EN"));
            }
            else
            {
                SourceString = "";
            }
        }

        private bool IsEmpty()
        {
            // "No Text" counts as empty; it is the same value that GetTerms appends to the term
            // list.
            return string.IsNullOrWhiteSpace(Term) || Term == "No Text";
        }

        private string GetTranslation()
        {
            if (!IsEmpty())
            {
                return LocalizationManager.GetTranslation(Term, false);
            }

            return PlaceHolderString;
        }

        private string GetDefaultTranslation()
        {
            if (!IsEmpty())
            {
                return LocalizationManager.GetTranslation(Term, overrideLanguage:"English");
            }

            return PlaceHolderString;
        }

        private List<string> GetTerms()
        {
            var terms = LocalizationManager.GetTermsList();
            terms.Add("No Text");

            return terms;
        }

        public override string ToString()
        {
            string translation = string.Empty;
            if (IsEmpty())
            {
                translation = PlaceHolderString;
            }
            else
            {
                translation = GetTranslation();
            }

            ApplyParameters(ref translation);

            return translation;
        }

        private void ApplyParameters(ref string translation)
        {
            // Per-term parameters run first, so they take precedence over global link resolution.
            // A token with no ParameterSet gives null through the ?. operator, which leaves it for
            // the second pass.
            LocalizationManager.ApplyLocalizationParams(ref translation,
                p => Parameters.FirstOrDefault(i => i.Parameter == p)?.Value);
            LocalizationManager.ApplyLocalizationParams(ref translation, p => LocaHelper.TryGetGlobalParameter(p));
        }
    }

    [Serializable]
    public class ParameterSet
    {
        public string Parameter;
        public string Value;
    }
}
