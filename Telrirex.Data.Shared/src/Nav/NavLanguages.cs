/*
 * Keeps two fixed tables of NAV languages, both filled once by the static constructor and only
 * read afterwards. One table links each LCID to a three-letter code and the other holds language
 * pack file details per LCID. Number lookups go through a dictionary built from the first table
 * and fall back first to the calling thread's culture and then to the LCID 0 entry. Code lookups
 * scan the dictionary values and return an LCID -1 sentinel on a miss. ToArray and GetLanguagePack
 * return fresh array copies. Callers need no setup or call order, because first access runs the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using GartaDex;

namespace Telrirex.Data.Shared.Nav
{
    /// <summary>
    /// Representa os idiomas do NAV.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class NavLanguages
    {

        /// <summary>
        /// Master list in declaration order, and the single source for LanguageDictionary and
        /// ToArray. It is never modified after the static constructor runs.
        /// </summary>
        private static readonly NavLanguageInfo[] myLanguages;
        /// <summary>
        /// Language pack details, one entry per LCID. Entries with empty strings have no pack. This
        /// table is kept separate from myLanguages and is only exposed through GetLanguagePack.
        /// Nothing in the code checks that its LCIDs match those in myLanguages.
        /// </summary>
        private static readonly NavExtensionDetails[] myLanguagesExtension;
        /// <summary>
        /// Index by LCID, built once in the static constructor. After that it is only read, so
        /// concurrent lookups do not change it.
        /// </summary>
        private static Dictionary<Int32, NavLanguageInfo> LanguageDictionary { get; set; }

        /// <summary>
        /// Runs once, before the first use of any member. All three tables are filled here, so
        /// every public method can assume they are complete.
        /// </summary>
        static NavLanguages()
        {
            // Each entry pairs a Windows LCID with a three-letter code. LCIDs must be unique,
            // because the dictionary built below uses Add and would throw on a repeated key. Codes
            // may repeat, as with AZE and UZB, which each appear under two LCIDs.
            myLanguages = new NavLanguageInfo[]
            {
                new NavLanguageInfo(0x00000, "000")
                , new NavLanguageInfo(0x00436, "AFK")
                , new NavLanguageInfo(0x00401, "ARA")
                , new NavLanguageInfo(0x03001, "ARB")
                , new NavLanguageInfo(0x00C01, "ARE")
                , new NavLanguageInfo(0x01401, "ARG")
                , new NavLanguageInfo(0x03C01, "ARH")
                , new NavLanguageInfo(0x00801, "ARI")
                , new NavLanguageInfo(0x02C01, "ARJ")
                , new NavLanguageInfo(0x03401, "ARK")
                , new NavLanguageInfo(0x01001, "ARL")
                , new NavLanguageInfo(0x01801, "ARM")
                , new NavLanguageInfo(0x02001, "ARO")
                , new NavLanguageInfo(0x04001, "ARQ")
                , new NavLanguageInfo(0x02801, "ARS")
                , new NavLanguageInfo(0x01C01, "ART")
                , new NavLanguageInfo(0x03801, "ARU")
                , new NavLanguageInfo(0x02401, "ARY")
                , new NavLanguageInfo(0x0042C, "AZE")
                , new NavLanguageInfo(0x0082C, "AZE")
                , new NavLanguageInfo(0x0423, "BEL")
                , new NavLanguageInfo(0x0402, "BGR")
                , new NavLanguageInfo(0x141A, "BSB")
                , new NavLanguageInfo(0x0403, "CAT")
                , new NavLanguageInfo(0x0804, "CHS")
                , new NavLanguageInfo(0x0404, "CHT")
                , new NavLanguageInfo(0x0405, "CSY")
                , new NavLanguageInfo(0x0452, "CYM")
                , new NavLanguageInfo(0x0406, "DAN")
                , new NavLanguageInfo(0x0C07, "DEA")
                , new NavLanguageInfo(0x1407, "DEC")
                , new NavLanguageInfo(0x1007, "DEL")
                , new NavLanguageInfo(0x0807, "DES")
                , new NavLanguageInfo(0x0407, "DEU")
                , new NavLanguageInfo(0x0465, "DIV")
                , new NavLanguageInfo(0x0408, "ELL")
                , new NavLanguageInfo(0x0C09, "ENA")
                , new NavLanguageInfo(0x2409, "ENB")
                , new NavLanguageInfo(0x1009, "ENC")
                , new NavLanguageInfo(0x0809, "ENG")
                , new NavLanguageInfo(0x1809, "ENI")
                , new NavLanguageInfo(0x2009, "ENJ")
                , new NavLanguageInfo(0x2809, "ENL")
                , new NavLanguageInfo(0x3409, "ENP")
                , new NavLanguageInfo(0x1C09, "ENS")
                , new NavLanguageInfo(0x2C09, "ENT")
                , new NavLanguageInfo(0x0409, "ENU")
                , new NavLanguageInfo(0x3009, "ENW")
                , new NavLanguageInfo(0x1409, "ENZ")
                , new NavLanguageInfo(0x180A, "ESA")
                , new NavLanguageInfo(0x400A, "ESB")
                , new NavLanguageInfo(0x140A, "ESC")
                , new NavLanguageInfo(0x1C0A, "ESD")
                , new NavLanguageInfo(0x440A, "ESE")
                , new NavLanguageInfo(0x300A, "ESF")
                , new NavLanguageInfo(0x100A, "ESG")
                , new NavLanguageInfo(0x480A, "ESH")
                , new NavLanguageInfo(0x4C0A, "ESI")
                , new NavLanguageInfo(0x340A, "ESL")
                , new NavLanguageInfo(0x080A, "ESM")
                , new NavLanguageInfo(0x0C0A, "ESN")
                , new NavLanguageInfo(0x240A, "ESO")
                , new NavLanguageInfo(0x040A, "ESP")
                , new NavLanguageInfo(0x280A, "ESR")
                , new NavLanguageInfo(0x2C0A, "ESS")
                , new NavLanguageInfo(0x540A, "EST")
                , new NavLanguageInfo(0x500A, "ESU")
                , new NavLanguageInfo(0x200A, "ESV")
                , new NavLanguageInfo(0x380A, "ESY")
                , new NavLanguageInfo(0x3C0A, "ESZ")
                , new NavLanguageInfo(0x0425, "ETI")
                , new NavLanguageInfo(0x042D, "EUQ")
                , new NavLanguageInfo(0x0429, "FAR")
                , new NavLanguageInfo(0x040B, "FIN")
                , new NavLanguageInfo(0x0438, "FOS")
                , new NavLanguageInfo(0x040C, "FRA")
                , new NavLanguageInfo(0x080C, "FRB")
                , new NavLanguageInfo(0x0C0C, "FRC")
                , new NavLanguageInfo(0x140C, "FRL")
                , new NavLanguageInfo(0x180C, "FRM")
                , new NavLanguageInfo(0x100C, "FRS")
                , new NavLanguageInfo(0x0456, "GLC")
                , new NavLanguageInfo(0x0447, "GUJ")
                , new NavLanguageInfo(0x040D, "HEB")
                , new NavLanguageInfo(0x0439, "HIN")
                , new NavLanguageInfo(0x101A, "HRB")
                , new NavLanguageInfo(0x041A, "HRV")
                , new NavLanguageInfo(0x040E, "HUN")
                , new NavLanguageInfo(0x042B, "HYE")
                , new NavLanguageInfo(0x0421, "IND")
                , new NavLanguageInfo(0x040F, "ISL")
                , new NavLanguageInfo(0x0410, "ITA")
                , new NavLanguageInfo(0x0810, "ITS")
                , new NavLanguageInfo(0x0411, "JPN")
                , new NavLanguageInfo(0x044B, "KAN")
                , new NavLanguageInfo(0x0437, "KAT")
                , new NavLanguageInfo(0x043F, "KKZ")
                , new NavLanguageInfo(0x0457, "KNK")
                , new NavLanguageInfo(0x0412, "KOR")
                , new NavLanguageInfo(0x0440, "KYR")
                , new NavLanguageInfo(0x0427, "LTH")
                , new NavLanguageInfo(0x0426, "LVI")
                , new NavLanguageInfo(0x044E, "MAR")
                , new NavLanguageInfo(0x042F, "MKI")
                , new NavLanguageInfo(0x043A, "MLT")
                , new NavLanguageInfo(0x0450, "MON")
                , new NavLanguageInfo(0x0481, "MRI")
                , new NavLanguageInfo(0x083E, "MSB")
                , new NavLanguageInfo(0x043E, "MSL")
                , new NavLanguageInfo(0x0813, "NLB")
                , new NavLanguageInfo(0x0413, "NLD")
                , new NavLanguageInfo(0x0814, "NON")
                , new NavLanguageInfo(0x0414, "NOR")
                , new NavLanguageInfo(0x046C, "NSO")
                , new NavLanguageInfo(0x0446, "PAN")
                , new NavLanguageInfo(0x0415, "PLK")
                , new NavLanguageInfo(0x0416, "PTB")
                , new NavLanguageInfo(0x0816, "PTG")
                , new NavLanguageInfo(0x046B, "QUB")
                , new NavLanguageInfo(0x086B, "QUE")
                , new NavLanguageInfo(0x0C6B, "QUP")
                , new NavLanguageInfo(0x0418, "ROM")
                , new NavLanguageInfo(0x0419, "RUS")
                , new NavLanguageInfo(0x044F, "SAN")
                , new NavLanguageInfo(0x041B, "SKY")
                , new NavLanguageInfo(0x0424, "SLV")
                , new NavLanguageInfo(0x183B, "SMA")
                , new NavLanguageInfo(0x1C3B, "SMB")
                , new NavLanguageInfo(0x043B, "SME")
                , new NavLanguageInfo(0x083B, "SMF")
                , new NavLanguageInfo(0x0C3B, "SMG")
                , new NavLanguageInfo(0x103B, "SMJ")
                , new NavLanguageInfo(0x143B, "SMK")
                , new NavLanguageInfo(0x243B, "SMN")
                , new NavLanguageInfo(0x203B, "SMS")
                , new NavLanguageInfo(0x041C, "SQI")
                , new NavLanguageInfo(0x0C1A, "SRB")
                , new NavLanguageInfo(0x081A, "SRL")
                , new NavLanguageInfo(0x1C1A, "SRN")
                , new NavLanguageInfo(0x181A, "SRS")
                , new NavLanguageInfo(0x041D, "SVE")
                , new NavLanguageInfo(0x081D, "SVF")
                , new NavLanguageInfo(0x0441, "SWK")
                , new NavLanguageInfo(0x045A, "SYR")
                , new NavLanguageInfo(0x0449, "TAM")
                , new NavLanguageInfo(0x044A, "TEL")
                , new NavLanguageInfo(0x041E, "THA")
                , new NavLanguageInfo(0x041F, "TRK")
                , new NavLanguageInfo(0x0432, "TSN")
                , new NavLanguageInfo(0x0444, "TTT")
                , new NavLanguageInfo(0x0422, "UKR")
                , new NavLanguageInfo(0x0420, "URD")
                , new NavLanguageInfo(0x0843, "UZB")
                , new NavLanguageInfo(0x0443, "UZB")
                , new NavLanguageInfo(0x042A, "VIT")
                , new NavLanguageInfo(0x0434, "XHO")
                , new NavLanguageInfo(0x0C04, "ZHH")
                , new NavLanguageInfo(0x1004, "ZHI")
                , new NavLanguageInfo(0x1404, "ZHM")
                , new NavLanguageInfo(0x0435, "ZUL")
            };

            // Positional arguments are the LCID, the extension file name, the translation file
            // name and the display name, judging by the values in the filled rows. The LCID 0 row
            // holds placeholder text rather than real pack names.
            myLanguagesExtension = new NavExtensionDetails[]
            {
                new NavExtensionDetails(0x00000, "000",   "0000",                        "00000")
                , new NavExtensionDetails(0x00436, "",                                   "",                                    "")
                , new NavExtensionDetails(0x00401, "",                                   "",                                    "")
                , new NavExtensionDetails(0x03001, "",                                   "",                                    "")
                , new NavExtensionDetails(0x00C01, "",                                   "",                                    "")
                , new NavExtensionDetails(0x01401, "",                                   "",                                    "")
                , new NavExtensionDetails(0x03C01, "",                                   "",                                    "")
                , new NavExtensionDetails(0x00801, "",                                   "",                                    "")
                , new NavExtensionDetails(0x02C01, "",                                   "",                                    "")
                , new NavExtensionDetails(0x03401, "",                                   "",                                    "")
                , new NavExtensionDetails(0x01001, "",                                   "",                                    "")
                , new NavExtensionDetails(0x01801, "",                                   "",                                    "")
                , new NavExtensionDetails(0x02001, "",                                   "",                                    "")
                , new NavExtensionDetails(0x04001, "",                                   "",                                    "")
                , new NavExtensionDetails(0x02801, "",                                   "",                                    "")
                , new NavExtensionDetails(0x01C01, "",                                   "",                                    "")
                , new NavExtensionDetails(0x03801, "",                                   "",                                    "")
                , new NavExtensionDetails(0x02401, "",                                   "",                                    "")
                , new NavExtensionDetails(0x0042C, "",                                   "",                                    "")
                , new NavExtensionDetails(0x0082C, "",                                   "",                                    "")
                , new NavExtensionDetails(0x0423,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0402,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x141A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0403,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0804,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0404,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0405,  "Microsoft_Czech language (Czechia).app",          "Base Application.cs-CZ.xlf", "Czech language (Czechia)")
                , new NavExtensionDetails(0x0452,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0406,  "Microsoft_Danish language (Denmark).app",         "Base Application.da-DK.xlf", "Danish language (Denmark)")
                , new NavExtensionDetails(0x0C07,  "Microsoft_German language (Austria).app",         "Base Application.de-AT.xlf", "German language (Austria)")
                , new NavExtensionDetails(0x1407,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1007,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0807,  "Microsoft_German language (Switzerland).app",      "Base Application.de-CH.xlf", "German language (Switzerland)")
                , new NavExtensionDetails(0x0407,  "Microsoft_German language (Germany).app",          "Base Application.de-DE.xlf", "German language (Germany)")
                , new NavExtensionDetails(0x0465,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0408,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0C09,  "Microsoft_English language (Australia).app",       "Base Application.en-AU.xlf", "English language (Australia)")
                , new NavExtensionDetails(0x2409,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1009,  "Microsoft_English language (Canada).app",          "Base Application.en-CA.xlf", "English language (Canada)")
                , new NavExtensionDetails(0x0809,  "Microsoft_English language (United Kingdom).app",  "Base Application.en-GB.xlf", "English language (United Kingdom)")
                , new NavExtensionDetails(0x1809,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x2009,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x2809,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x3409,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1C09,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x2C09,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0409,  "Microsoft_English language (United States).app",    "Base Application.en-US.xlf", "English language (United States)")
                , new NavExtensionDetails(0x3009,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1409,  "Microsoft_English language (New Zealand).app",      "Base Application.en-NZ.xlf", "English language (New Zealand)")
                , new NavExtensionDetails(0x180A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x400A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x140A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1C0A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x440A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x300A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x100A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x480A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x4C0A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x340A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x080A,  "Microsoft_Spanish language (Mexico).app",          "Base Application.es-MX.xlf", "Spanish language (Mexico)")
                , new NavExtensionDetails(0x0C0A,  "Microsoft_Spanish language (Spain).app",           "Base Application.es-ES.xlf", "Spanish language (Spain)")
                , new NavExtensionDetails(0x240A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x040A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x280A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x2C0A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x540A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x500A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x200A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x380A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x3C0A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0425,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x042D,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0429,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x040B,  "Microsoft_Finnish language (Finland).app",         "Base Application.fi-FI.xlf", "Finnish language (Finland)")
                , new NavExtensionDetails(0x0438,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x040C,  "Microsoft_French language (France).app",           "Base Application.fr-FR.xlf", "French language (France)")
                , new NavExtensionDetails(0x080C,  "Microsoft_French language (Belgium).app",          "Base Application.fr-BE.xlf", "French language (Belgium)")
                , new NavExtensionDetails(0x0C0C,  "Microsoft_French language (Canada).app",           "Base Application.fr-CA.xlf", "French language (Canada)")
                , new NavExtensionDetails(0x140C,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x180C,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x100C,  "Microsoft_French language (Switzerland)",          "Base Application.fr-CH.xlf", "French language (Switzerland)")
                , new NavExtensionDetails(0x0456,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0447,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x040D,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0439,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x101A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x041A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x040E,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x042B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0421,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x040F,  "Microsoft_Icelandic language (Iceland).app",       "Base Application.is-IS.xlf", "Icelandic language (Iceland)")
                , new NavExtensionDetails(0x0410,  "Microsoft_Italian language (Italy).app",           "Base Application.it-IT.xlf", "Italian language (Italy)")
                , new NavExtensionDetails(0x0810,  "Microsoft_Italian language (Switzerland).app",     "Base Application.it-CH.xlf", "Italian language (Switzerland)")
                , new NavExtensionDetails(0x0411,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x044B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0437,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x043F,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0457,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0412,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0440,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0427,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0426,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x044E,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x042F,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x043A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0450,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0481,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x083E,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x043E,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0813,  "Microsoft_Dutch language (Belgium).app",           "Base Application.nl-BE.xlf", "Dutch language (Belgium)")
                , new NavExtensionDetails(0x0413,  "Microsoft_Dutch language (Netherlands).app",       "Base Application.nl-NL.xlf", "Dutch language (Netherlands)")
                , new NavExtensionDetails(0x0814,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0414,  "Microsoft_Norwegian language (Norway).app",        "Base Application.nb-NO.xlf", "Norwegian language (Norway)")
                , new NavExtensionDetails(0x046C,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0446,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0415,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0416,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0816,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x046B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x086B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0C6B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0418,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0419,  "Microsoft_Russian language (Russia).app",          "Base Application.ru-RU.xlf", "Russian language (Russia)")
                , new NavExtensionDetails(0x044F,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x041B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0424,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x183B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1C3B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x043B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x083B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0C3B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x103B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x143B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x243B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x203B,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x041C,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0C1A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x081A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1C1A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x181A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x041D,  "Microsoft_Swedish language (Sweden).app",          "Base Application.sv-SE.xlf", "Swedish language (Sweden)")
                , new NavExtensionDetails(0x081D,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0441,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x045A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0449,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x044A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x041E,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x041F,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0432,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0444,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0422,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0420,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0843,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0443,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x042A,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0434,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0C04,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1004,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x1404,  "",                                   "",                                    "")
                , new NavExtensionDetails(0x0435,  "",                                   "",                                    "")
            };

            // Sized to the table length so that no rehashing happens while it is filled.
            LanguageDictionary = new Dictionary<Int32, NavLanguageInfo>(myLanguages.Length);

            // Insertion follows the order of myLanguages, so the LCID 0 entry is the first to go
            // in.
            foreach (NavLanguageInfo language in myLanguages)
            {
                // Add throws ArgumentException on a duplicate LCID. Because this runs inside the
                // static constructor, that failure would become a TypeInitializationException, and
                // every later use of NavLanguages would fail the same way.
                LanguageDictionary.Add(language.LCID, language);
            }
        }

        /// <summary>
        /// Returns the language for an LCID, never null. For example, 0x0409 gives ENU. An unknown
        /// value such as 0x9999 falls back to the current culture's LCID, and then to the LCID 0
        /// entry.
        /// </summary>
        public static NavLanguageInfo GetLanguage(Int32 lcid)
        {
            // Each TryGetValue call assigns this out variable, and the second call runs only when
            // the first fails. After a first miss the variable holds a default value, but the
            // second call overwrites it, so the value that reaches the final return always came
            // from a successful lookup. For example, 0x0816 is found directly and gives PTG
            // without the culture being read. Passing 0 returns the LCID 0 entry on the first try.
            // If an unknown number is passed on a thread whose culture is the invariant culture
            // (LCID 127, not in the table), both lookups miss and the result is the LCID 0 entry.
            NavLanguageInfo language;
            // Tries the requested LCID first, then the LCID of the calling thread's current
            // culture. The fallback therefore depends on which thread makes the call, so two
            // threads passing the same unknown number can get different languages.
            if (!LanguageDictionary.TryGetValue(lcid, out language)
                && !LanguageDictionary.TryGetValue(Thread.CurrentThread.CurrentCulture.LCID, out language))
            {
                //Se ainda não consegui nenhuma vou buscar a default
                return LanguageDictionary[0];
            }

            // Reached when either the requested LCID or the current culture's LCID was found.
            return language;
        }

        /// <summary>
        /// Looks a language up by its three-letter code using the IsEquivalentTo comparison. An
        /// unmatched code returns an entry with LCID -1 and an empty code instead of throwing.
        /// </summary>
        public static NavLanguageInfo GetLanguage(String languageCode)
        {
            // When a code appears under more than one LCID, as AZE and UZB do, the first match in
            // the dictionary's enumeration order wins. The Dictionary contract does not guarantee
            // that order, so it should not be relied on.
            NavLanguageInfo navLanguage = LanguageDictionary.Values.FirstOrDefault(language => languageCode.IsEquivalentTo(language.Code));

            // FirstOrDefault returns default(NavLanguageInfo) when nothing matches, so "not found"
            // is detected by comparing with the default value. A table entry that happened to
            // equal the default would also be reported as not found.
            if (navLanguage.Equals(default(NavLanguageInfo)))
            {
                // A fresh sentinel that is not in the table, so callers can test for LCID -1.
                return new NavLanguageInfo(-1, String.Empty);
            }

            // On a match this is an entry stored in the dictionary, so it carries a real LCID from
            // myLanguages. Passing that LCID to GetLanguage(Int32) gives back an entry with the
            // same code. For AZE the LCID may be either 0x042C or 0x082C, and either one maps back
            // to an AZE entry. The LCID 0 entry is included in the scan, so its code "000" can
            // match as well.
            return navLanguage;
        }

        /// <summary>
        /// Returns a new array in declaration order. Callers can overwrite its slots without
        /// affecting the shared table.
        /// </summary>
        public static NavLanguageInfo[] ToArray()
        {
            // The length comes from myLanguages, which never changes after the static constructor,
            // so every call returns an array of the same length. Each call allocates a new array.
            // The dictionary plays no part here, so entries that share a code are both present.
            var languages = new NavLanguageInfo[myLanguages.Length];
            // CopyTo into an array of equal length copies every entry, starting at index 0.
            myLanguages.CopyTo(languages, 0);

            // Index 0 holds the LCID 0 entry, and AZE and UZB each appear twice. The order follows
            // the initializer, not the numeric LCID or the code. For example, AFK (0x0436) sits at
            // index 1, ahead of ARA (0x0401) at index 2, even though 0x0401 is the smaller number.
            return languages;
        }

        /// <summary>
        /// Returns a copy of the language pack table in declaration order, including the entries
        /// whose strings are empty.
        /// </summary>
        public static NavExtensionDetails[] GetLanguagePack()
        {
            // The length comes from myLanguagesExtension, not from myLanguages. In the listed
            // data, the row at each index has the same LCID as the myLanguages row at that index;
            // for example, index 1 is 0x00436 in both. Pairing the two arrays by index therefore
            // depends on both initializers keeping the same length and order, while matching on
            // LCID does not.
            var languagePack = new NavExtensionDetails[myLanguagesExtension.Length];
            // Copying means that writes to the returned array's slots do not reach
            // myLanguagesExtension.
            myLanguagesExtension.CopyTo(languagePack, 0);

            // Rows that have no pack are returned too, with all three strings empty. The LCID 0
            // row holds non-empty placeholder text, so a filter that only tests for empty strings
            // will keep that row.
            return languagePack;
        }
    }
}
