/*
 * Holds a static lookup table that maps internal property keys to English and German display
 * names, so code can show labels or find cable-tray parameters in whichever language the host
 * uses. InitializeLanguageDictionary must run first: it stores the system language and fills the
 * table, and GetValue, GetTypeParameter and GetInstanceParameter all read that same shared table
 * and language. Before it runs, GetValue throws for every key and both parameter lookups return
 * null.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace CalviRen.internationalization
{
    public abstract class DataDictionary
    {
        /// <summary>
        /// One table entry, where Property is both the key the entry is stored under and the name
        /// callers pass in, and the other two fields are the texts returned per language.
        /// </summary>
        public struct LanguageSpecificData
        {
            /// <summary>
            /// Copied as the dictionary key when the entry is added, so it must be unique across
            /// all entries or Add throws.
            /// </summary>
            public string Property;
            public string English;
            public string German;
        }

        /// <summary>
        /// Shared by every caller for the whole session; it is empty until
        /// InitializeLanguageDictionary runs and is rebuilt from scratch on each later call.
        /// </summary>
        private static Dictionary<string, LanguageSpecificData> _languageDictionary = new();

        /// <summary>
        /// Used as the fallback language whenever GetValue is called without an explicit language;
        /// it stays at the enum default until InitializeLanguageDictionary assigns it.
        /// </summary>
        public static LanguageType RevitSystemLanguage;
        /// <summary>
        /// Resolves the display text for a key. For example, after initializing with German,
        /// GetValue("weight") returns "Gewicht", while GetValue("weight", LanguageType.English_USA)
        /// returns "Weight".
        /// </summary>
        public static string GetValue(string key, LanguageType language = LanguageType.Unknown)
        {
            // Unknown is the parameter default, so leaving out the language argument means using
            // the stored system language.
            LanguageType languageType = language == LanguageType.Unknown ? RevitSystemLanguage : language;

            if (_languageDictionary.ContainsKey(key))
            {
                // Only German gets its own text; every other language, including any not listed in
                // the struct, falls through to the English text.
                switch (languageType)
                {
                    case LanguageType.German:
                        return _languageDictionary[key].German;
                    default:
                        return _languageDictionary[key].English;
                }
            }
            else
            {
                // An unknown key, or any key before initialization, ends here rather than
                // returning null, so callers must pass keys that exist in the table.
                throw new Exception("DataDictionary does not contain key: '"+key+"'!");
            }
        }

        /// <summary>
        /// Records the host language and loads the fixed set of entries; later calls to GetValue
        /// and the parameter lookups depend on this having run.
        /// </summary>
        public static void InitializeLanguageDictionary(LanguageType revitSystemLanguage)
        {
            RevitSystemLanguage = revitSystemLanguage;

            // Clearing first lets the method be called again, for example after a language change,
            // without Add throwing on keys that are already present.
            _languageDictionary.Clear();

            LanguageSpecificData article = new()
            {
                Property = "productCode",
                English = "Article",
                German = "Artikel"
            };

            // Each entry is keyed by its own Property text, so the key callers use is exactly the
            // Property string set in the initializer above.
            _languageDictionary.Add(article.Property, article);

            LanguageSpecificData crossSectionArea = new()
            {
                Property = "crossSectionArea",
                English = "Cross section area",
                German = "Querschnittsflaeche"
            };

            _languageDictionary.Add(crossSectionArea.Property, crossSectionArea);

            LanguageSpecificData distributedLoadControlCable = new()
            {
                Property = "distributedLoadControlCable",
                English = "Distributed load control cable",
                German = "Streckenlast Steuerungskabel"
            };

            _languageDictionary.Add(distributedLoadControlCable.Property, distributedLoadControlCable);

            LanguageSpecificData distributedLoadPowerCable = new()
            {
                Property = "distributedLoadPowerCable",
                English = "Distributed load power cable",
                German = "Streckenlast Leistungskabel"
            };

            _languageDictionary.Add(distributedLoadPowerCable.Property, distributedLoadPowerCable);

            LanguageSpecificData productManufacturer = new ()
            {
                Property = "productManufacturer",
                English = "Product Manufacturer",
                German = "Produkthersteller"
            };

            _languageDictionary.Add(productManufacturer.Property, productManufacturer);

            LanguageSpecificData materialThickness = new()
            {
                Property = "materialThickness",
                English = "Material thickness",
                German = "Materialstaerke"
            };

            _languageDictionary.Add(materialThickness.Property, materialThickness);

            LanguageSpecificData maximumLength = new()
            {
                Property = "maximumLength",
                English = "Maximum length",
                German = "Maximale Laenge"
            };

            _languageDictionary.Add(maximumLength.Property, maximumLength);

            LanguageSpecificData maximumLoad = new()
            {
                Property = "maximumLoad",
                English = "Maximum load",
                German = "Maximale Last"
            };

            _languageDictionary.Add(maximumLoad.Property, maximumLoad);

            LanguageSpecificData productCategory = new()
            {
                Property = "productCategory",
                English = "Product category",
                German = "Produktkategory"
            };

            _languageDictionary.Add(productCategory.Property, productCategory);

            LanguageSpecificData productDescription = new()
            {
                Property = "productDescription",
                English = "Product description",
                German = "Produktbeschreibung"
            };

            _languageDictionary.Add(productDescription.Property, productDescription);

            LanguageSpecificData productMaterial = new()
            {
                Property = "productMaterial",
                English = "Product material",
                German = "Produktmaterial"
            };

            _languageDictionary.Add(productMaterial.Property, productMaterial);

            LanguageSpecificData productMaterialDescription = new()
            {
                Property = "productMaterialDescription",
                English = "Product material description",
                German = "Produktmaterialbeschreibung"
            };

            _languageDictionary.Add(productMaterialDescription.Property, productMaterialDescription);

            LanguageSpecificData productNote = new()
            {
                Property = "productNote",
                English = "Product note",
                German = "Produktnotiz"
            };

            _languageDictionary.Add(productNote.Property, productNote);

            LanguageSpecificData productType = new()
            {
                Property = "productType",
                English = "Product type",
                German = "Produkttyp"
            };

            _languageDictionary.Add(productType.Property, productType);

            LanguageSpecificData weight = new()
            {
                Property = "weight",
                English = "Weight",
                German = "Gewicht"
            };

            _languageDictionary.Add(weight.Property, weight);

            LanguageSpecificData length = new()
            {
                Property = "length",
                English = "Length",
                German = "Länge"
            };

            _languageDictionary.Add(length.Property, length);

            LanguageSpecificData height = new()
            {
                Property = "height",
                English = "Height",
                German = "Höhe"
            };

            _languageDictionary.Add(height.Property, height);

            LanguageSpecificData width = new()
            {
                Property = "width",
                English = "Width",
                German = "Breite"
            };

            _languageDictionary.Add(width.Property, width);

            LanguageSpecificData imageURL = new()
            {
                Property = "imageURL",
                English = "Image URL",
                German = "Bild URL"
            };

            _languageDictionary.Add(imageURL.Property, imageURL);

            LanguageSpecificData dataSheetURL = new()
            {
                Property = "dataSheetURL",
                English = "Data sheet URL",
                German = "Datenblatt URL"
            };

            _languageDictionary.Add(dataSheetURL.Property, dataSheetURL);

            LanguageSpecificData assemblingInstructionsURL = new()
            {
                Property = "assemblingInstructionsURL",
                English = "Assembling instructions URL",
                German = "Montageanleitung"
            };

            _languageDictionary.Add(assemblingInstructionsURL.Property, assemblingInstructionsURL);

            LanguageSpecificData cableManagementSystems = new()
            {
                Property = "cableManagementSystems",
                English = "Cable management systems",
                German = "Kabeltragsysteme"
            };

            _languageDictionary.Add(cableManagementSystems.Property, cableManagementSystems);

            // Both texts contain a line break, so wherever this label is shown it spans two lines.
            LanguageSpecificData productManager = new()
            {
                Property = "productManager",
                English = "Product\nManager",
                German = "Produkt\nManager"
            };

            _languageDictionary.Add(productManager.Property, productManager);

            LanguageSpecificData cableTrays = new()
            {
                Property = "cableTrays",
                English = "Cable Trays",
                German = "Kabeltrassen"
            };

            _languageDictionary.Add(cableTrays.Property, cableTrays);
        }

        /// <summary>
        /// Finds a type parameter by its display name rather than its key: it tries the English
        /// name first and then the German one, so a type whose parameters were created in either
        /// language is found. It returns null when the key is not in the table or neither name
        /// matches.
        /// </summary>
        public static Parameter GetTypeParameter(CableTrayType cableTrayType, string parameterName)
        {
            Parameter param = null;
            if (_languageDictionary.ContainsKey(parameterName))
            {
                // LookupParameter matches on the parameter's visible name, which is why the
                // translated text is passed instead of the key.
                param = cableTrayType.LookupParameter(_languageDictionary[parameterName].English);

                if (param is null)
                    param = cableTrayType.LookupParameter(_languageDictionary[parameterName].German);

                return param;
            }

            return null;
        }

        /// <summary>
        /// Same two-step English-then-German lookup as GetTypeParameter, but run against a placed
        /// cable-tray instance instead of its type.
        /// </summary>
        public static Parameter GetInstanceParameter(CableTray cableTray, string parameterName) 
        {
            Parameter param = null;
            if (_languageDictionary.ContainsKey(parameterName))
            {
                param = cableTray.LookupParameter(_languageDictionary[parameterName].English);

                if (param is null)
                    param = cableTray.LookupParameter(_languageDictionary[parameterName].German);

                return param;
            }

            return null;
        }
    }
}
